/*
 * Deserializes JSON text into a requested type through one shared JavaScriptSerializer.
 */
using System.Web.Script.Serialization;

public static class JsonHelper
{
    private static JavaScriptSerializer _json = new JavaScriptSerializer();
    public static T Deserialize<T>(string json)
    {
        return _json.Deserialize<T>(json);
    }
}
