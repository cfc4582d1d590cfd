/*
 * Lists five stages, numbered 0 to 4 in declared order, from not started to done.
 */
namespace Pelvatra
{
    public enum State
    {
        NotStarted,
        Started,
        DownLoad,
        Reparation,
        Done
    }
}
