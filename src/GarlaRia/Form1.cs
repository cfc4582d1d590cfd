/*
 * Borderless launcher window that reads a remote version line, offers Install, Update or Play,
 * hands downloads and repairs to LauncherService and shows their progress, rotates up to three
 * remote news tiles and keeps a Discord rich presence. Form1_Load builds the service and starts
 * the Task worker thread, which polls the shared Task_State: Started runs the version check in
 * Run, DownLoad and Reparation run the service, and click handlers move the state from Done back
 * to one of those. Worker and service threads reach controls through Invoke, and downloader events
 * feed the rounded progress bar through shared fields whose phase rank and percent do not go back
 * until a reset. Lang, kept in a two-letter file, selects images and strings everywhere, and
 * SetLang also rewrites the installed client's language config. When the check fails, a probe of
 * the host chooses between a maintenance screen and an unavailable screen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Pelvatra;
using Pelvatra.Properties;
using System.Net;
using DiscordRPC;
using DiscordRPC.Logging;
using System.Web.Script.Serialization;
using System.Text;
using GarlaRia.Services;
using GarlaRia.Models;

namespace GarlaRia
{
	public class Form1 : Form
	{
		#region Variables
		/// <summary>
		/// Drag state for the borderless window: a left MouseDown sets it and stores the cursor
		/// offset in MouseDownX and MouseDownY, MouseMove moves the form while it is set, and a
		/// left MouseUp clears it.
		/// </summary>
		private bool ActiveDragged = false;
		private int MouseDownX;
		private int MouseDownY;
		/// <summary>
		/// Scratch location reused by the drag handler on each mouse move.
		/// </summary>
		private Point point;
		private LauncherService LauncherService;
		private Thread Thread_Task;
		private Thread Thread_News;
		/// <summary>
		/// Polled by the worker loop every 2 s and written from the UI thread; Started triggers the
		/// version check, DownLoad and Reparation the service run, and Done leaves the loop idle
		/// and is the state the click handlers require before starting new work.
		/// </summary>
		public State Task_State;

		private RoundedDownloadProgressBar downloadProgressBar;
		/// <summary>
		/// -1 means no percent has been shown since the last reset; any other value is the floor
		/// below which UpdateDownloadProgressBar and the speed handler do not let the shown percent
		/// fall.
		/// </summary>
		private int lastDownloadPercent = -1;
		/// <summary>
		/// Byte figures of the last speed event; the downloaded count is kept from going down, and
		/// a new total restarts it only when no total was known or the new one is below the bytes
		/// already shown.
		/// </summary>
		private long lastDisplayedDownloadedBytes;
		private long lastDisplayedTotalBytes;
		/// <summary>
		/// Speed sample of the previous event; DateTime.MinValue marks no sample, so the first
		/// event after a reset shows the speed the downloader reported.
		/// </summary>
		private long lastSpeedCalcBytes;
		private DateTime lastSpeedCalcTime = DateTime.MinValue;
		/// <summary>
		/// Last positive speed shown, reused for up to 3 s of no progress, and afterwards whenever
		/// the computed speed is zero while bytes remain.
		/// </summary>
		private double lastDisplayedSpeedKb;
		private string currentProgressPhase = string.Empty;
		/// <summary>
		/// Rank of the phase on the bar: 1 for checking and calculating, 2 for downloading, 3 for
		/// building and extracting, 0 after a reset. Events of a lower rank are dropped, so a late
		/// speed event cannot replace an extraction label.
		/// </summary>
		private int currentProgressStage;
		/// <summary>
		/// Key, detail and percent of the last phase event, kept so
		/// RefreshCurrentProgressTextForLanguage can rebuild the label after a language change; an
		/// empty key means there is nothing to rebuild.
		/// </summary>
		private string lastProgressKey = string.Empty;
		private string lastProgressDetail = string.Empty;
		private int lastProgressPercent;

		/// <summary>
		/// Holds the two-letter language code; CheckLang reads it at start and SetLang rewrites it
		/// on each call.
		/// </summary>
		private readonly string locationPathLang = AppDomain.CurrentDomain.BaseDirectory + @"\PelvatraRetro\Lang.txt";
		/// <summary>
		/// Language config of the installed client; SetLang overwrites it with the embedded text
		/// for the chosen language, but only when the file already exists.
		/// </summary>
		private readonly string locationPathConfigLang = AppDomain.CurrentDomain.BaseDirectory + @"\PelvatraRetro\app\config-lang-fr.xml";

		/// <summary>
		/// Relative to currentPath; used to test whether the client is installed and to start it.
		/// </summary>
		private readonly string locationPathDofus = @"\app\Dofus.exe";

		public int maxFileCount = 0;
		public int currentFileCount = 0;

		/// <summary>
		/// Root folder under the application directory; created by the constructor and handed to
		/// the service as PathLauncher.
		/// </summary>
		private readonly string currentPath = (AppDomain.CurrentDomain.BaseDirectory + "\\PelvatraRetro\\");

		private long maxSize = 0; // KB
		private long MaxPourcentage = 0;
		private long MinSizeAlreadyDownloaded = 0;

		private string WebLink = "https://www.launcher-site.example/";
		/// <summary>
		/// Base URL from application settings; Form1_Load builds every service URL from it and
		/// IsLauncherInMaintenance probes a path under it.
		/// </summary>
		private string LinkHost = Settings.Default.LinkHost;
		/// <summary>
		/// Prefix joined with a slash to the image names read from the remote info line.
		/// </summary>
		private string LinkHostPicture = Settings.Default.LinkHostPicture;
		/// <summary>
		/// Replaced at runtime by the third field of the remote info line through
		/// ChangeLinkDiscord.
		/// </summary>
		private string DiscordLink = "https://discord.gg/INVITE_CODE";
		/// <summary>
		/// French until CheckLang finds a valid code; the image and text switches across the form
		/// key on FR, EN and ES.
		/// </summary>
		private string Lang = "FR";

		/// <summary>
		/// Set by EnableBoutonJouer; the language click handlers repost the up-to-date message only
		/// once it is true.
		/// </summary>
		private bool IsGameUpdated = false;
		/// <summary>
		/// News item that owns the background: tile, selection marker, then FR, EN and ES text. Set
		/// by EnableNews and by the rotation thread, read by the hover handlers and the news label.
		/// </summary>
		private Tuple<PictureBox, PictureBox, string, string, string> SelectedBox = null;

		/// <summary>
		/// Recreated whenever it is null or disposed, both at start and on each refresh tick.
		/// </summary>
		private DiscordRpcClient client = null;
		private System.Windows.Forms.Timer discordRpcTimer = null;
		/// <summary>
		/// Taken once, so the elapsed time shown in the presence keeps counting when the client is
		/// recreated.
		/// </summary>
		private Timestamps discordRpcTimestamp = null;

		/// <summary>
		/// Passed to each Notification; GetSafeUiFont uses its first family when it holds one.
		/// </summary>
		readonly PrivateFontCollection PrivateFonts = new PrivateFontCollection();
		private Stopwatch stopWatch = new Stopwatch();
		private NotifyIcon notifyIcon = new NotifyIcon();
		/// <summary>
		/// Filled by Run through EnableNews, one entry per tile whose image loaded, and walked by
		/// the rotation thread.
		/// </summary>
		private List<Tuple<PictureBox, PictureBox, string, string, string>> m_News = new List<Tuple<PictureBox, PictureBox, string, string, string>>();
		public bool CanNotify = true;
		private List<double> m_Speed = new List<double>();
		#endregion

		#region Controls
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.PictureBox pictureBoxJouer;
		private System.Windows.Forms.PictureBox pictureBoxSite;
		private System.Windows.Forms.PictureBox pictureBoxExit;
		private System.Windows.Forms.PictureBox pictureBoxMinimiser;
		private System.Windows.Forms.PictureBox pictureBoxDiscord;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.PictureBox pictureBoxInstaller;
		private System.Windows.Forms.PictureBox pictureBoxMaj;
		private System.Windows.Forms.PictureBox pictureBoxSetting;
		private System.Windows.Forms.PictureBox pictureBoxDofus;
		private System.Windows.Forms.PictureBox pictureBoxFond;
		private System.Windows.Forms.PictureBox pictureBoxFR;
		private System.Windows.Forms.PictureBox pictureBoxEN;
		private System.Windows.Forms.PictureBox pictureBoxES;
		private System.Windows.Forms.PictureBox pictureBoxReparer;
		private System.Windows.Forms.PictureBox pictureBxClearCache;
		private System.Windows.Forms.Label LabelInformation;
		private System.Windows.Forms.PictureBox pictureBoxNEWS;
		private System.Windows.Forms.PictureBox pictureBoxNews1;
		private System.Windows.Forms.PictureBox pictureBoxNews2;
		private System.Windows.Forms.PictureBox pictureBoxNews3;
		private System.Windows.Forms.PictureBox pictureBoxNewsSelected1;
		private System.Windows.Forms.PictureBox pictureBoxNewsSelected2;
		private System.Windows.Forms.PictureBox pictureBoxNewsSelected3;
		private System.Windows.Forms.Label labelTextNews;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		#endregion

		#region Init
		public Form1()
		{
			// With killFirst, a process is killed only when two or more share the launcher's
			// process name, and the one killed is whichever the system lists first.
			KillProcessByName("Pelvatra Retro", true);

			// CheckLang comes after InitializeComponent because SetLang clears the flag images and
			// sets the news label, which must already exist.
			this.InitializeComponent();
			this.CheckLang();

			this.notifyIcon.Icon = this.Icon;
			this.notifyIcon.Visible = false;
			this.notifyIcon.MouseDoubleClick += NotifyIcon_MouseDoubleClick;

			MouseDown += new System.Windows.Forms.MouseEventHandler(this.Pelvatra_MouseDown);
			MouseUp += new System.Windows.Forms.MouseEventHandler(this.Pelvatra_MouseUp);
			MouseMove += new System.Windows.Forms.MouseEventHandler(this.Pelvatra_MouseMove);
			KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);

			// Created after CheckLang; CheckLang writes the language file only when it already
			// found it, so the folder existed whenever a write happened.
			if (!Directory.Exists(this.currentPath))
				Directory.CreateDirectory(this.currentPath);

			// Load runs once the window handle exists, so the worker thread it starts can use
			// Invoke.
			Load += new System.EventHandler(this.Form1_Load);
			FormClosed += new FormClosedEventHandler(Form1_FormClosed);

			pictureBoxInstaller.MouseEnter += new EventHandler(this.PictureBoxInstaller_MouseEnter);
			pictureBoxInstaller.MouseLeave += new EventHandler(this.PictureBoxInstaller_MouseLeave);

			pictureBoxJouer.MouseEnter += new EventHandler(this.PictureBoxJouer_MouseEnter);
			pictureBoxJouer.MouseLeave += new EventHandler(this.PictureBoxJouer_MouseLeave);

			pictureBoxMaj.MouseEnter += new EventHandler(this.PictureBoxMaj_MouseEnter);
			pictureBoxMaj.MouseLeave += new EventHandler(this.PictureBoxMaj_MouseLeave);

			pictureBoxExit.MouseEnter += new EventHandler(this.PictureBoxExit_MouseEnter);
			pictureBoxExit.MouseLeave += new EventHandler(this.PictureBoxExit_MouseLeave);

			pictureBoxMinimiser.MouseEnter += new EventHandler(this.PictureBoxMinimiser_MouseEnter);
			pictureBoxMinimiser.MouseLeave += new EventHandler(this.PictureBoxMinimiser_MouseLeave);

			pictureBoxDiscord.MouseEnter += new EventHandler(this.PictureBoxDiscord_MouseEnter);
			pictureBoxDiscord.MouseLeave += new EventHandler(this.PictureBoxDiscord_MouseLeave);

			pictureBoxSite.MouseEnter += new EventHandler(this.PictureBoxSite_MouseEnter);
			pictureBoxSite.MouseLeave += new EventHandler(this.PictureBoxSite_MouseLeave);

			pictureBoxSetting.MouseEnter += new EventHandler(this.PictureBoxSetting_MouseEnter);
			pictureBoxSetting.MouseLeave += new EventHandler(this.PictureBoxSetting_MouseLeave);

			pictureBoxFR.MouseEnter += new EventHandler(this.PictureBoxFR_MouseEnter);
			pictureBoxFR.MouseLeave += new EventHandler(this.PictureBoxFR_MouseLeave);

			pictureBoxEN.MouseEnter += new EventHandler(this.PictureBoxEN_MouseEnter);
			pictureBoxEN.MouseLeave += new EventHandler(this.PictureBoxEN_MouseLeave);

			pictureBoxES.MouseEnter += new EventHandler(this.PictureBoxES_MouseEnter);
			pictureBoxES.MouseLeave += new EventHandler(this.PictureBoxES_MouseLeave);

			pictureBoxReparer.MouseEnter += new EventHandler(this.PictureBoxReparer_MouseEnter);
			pictureBoxReparer.MouseLeave += new EventHandler(this.PictureBoxReparer_MouseLeave);

			pictureBxClearCache.MouseEnter += new EventHandler(this.PictureBxClearCache_MouseEnter);
			pictureBxClearCache.MouseLeave += new EventHandler(this.PictureBxClearCache_MouseLeave);

			pictureBoxNews1.MouseEnter += new EventHandler(this.PictureBoxNews1_MouseEnter);
			pictureBoxNews1.MouseLeave += new EventHandler(this.PictureBoxNews1_MouseLeave);

			pictureBoxNews2.MouseEnter += new EventHandler(this.PictureBoxNews2_MouseEnter);
			pictureBoxNews2.MouseLeave += new EventHandler(this.PictureBoxNews2_MouseLeave);

			pictureBoxNews3.MouseEnter += new EventHandler(this.PictureBoxNews3_MouseEnter);
			pictureBoxNews3.MouseLeave += new EventHandler(this.PictureBoxNews3_MouseLeave);

			// Reparenting onto the background picture lets the transparent backgrounds of these
			// controls show that picture instead of the form.
			pictureBoxDofus.Parent = pictureBoxFond;

			LabelInformation.Parent = pictureBoxFond;

			// The bar is created hidden over the install button's position and shown when a
			// download or file check reports progress.
			this.InitializeDownloadProgressBar();

			this.pictureBoxFond.SizeMode = PictureBoxSizeMode.StretchImage;

			this.pictureBoxNEWS.SizeMode = PictureBoxSizeMode.StretchImage;
			this.pictureBoxNews1.SizeMode = PictureBoxSizeMode.StretchImage;
			this.pictureBoxNews2.SizeMode = PictureBoxSizeMode.StretchImage;
			this.pictureBoxNews3.SizeMode = PictureBoxSizeMode.StretchImage;

			// The news text sits inside the dark strip, so its location is relative to that strip.
			labelTextNews.Parent = pictureBoxNEWS;
			labelTextNews.Location = new System.Drawing.Point(8, 15);

			// Any Discord failure is swallowed so the launcher still opens; the refresh timer, if
			// it got started, keeps retrying.
			try
			{
				EnableDiscordRpc();
			}
			catch (Exception ex)
			{
			}
		}

		// News
		private void PictureBoxNews3_MouseLeave(object sender, EventArgs e)
		{
			// Find returns null when this tile never loaded, since EnableNews adds an item only
			// after its image loads; the handler then does nothing.
			var box = m_News.Find(news => news.Item1 == this.pictureBoxNews3);

			if (box == null)
				return;

			// Leaving a tile puts back the selected item's image, marker and text. SelectedBox is
			// set by then, because the first item EnableNews adds becomes selected.
			SetMainNewsImage(SelectedBox.Item1.Image);
			box.Item2.Visible = false;
			box.Item2.Image = Pelvatra.Properties.Resources.bouton;

			SelectedBox.Item2.Visible = true;

			SetLabelTextNews();
			// Also rebuilds the progress label from the stored phase in the current language.
			RefreshCurrentProgressTextForLanguage();
		}

		private void PictureBoxNews3_MouseEnter(object sender, EventArgs e)
		{
			var box = m_News.Find(news => news.Item1 == this.pictureBoxNews3);

			if (box == null)
				return;

			// Hovering previews the tile: its image fills the background, its marker turns orange
			// and the label shows its text, until leave restores the selection.
			SetMainNewsImage(box.Item1.Image);
			box.Item2.Visible = true;
			box.Item2.Image = Pelvatra.Properties.Resources.bouton_orange;

			SetLabelTextNews(box);
		}

		private void PictureBoxNews2_MouseLeave(object sender, EventArgs e)
		{
			var box = m_News.Find(news => news.Item1 == this.pictureBoxNews2);

			if (box == null)
				return;

			SetMainNewsImage(SelectedBox.Item1.Image);
			box.Item2.Visible = false;
			box.Item2.Image = Pelvatra.Properties.Resources.bouton;

			SelectedBox.Item2.Visible = true;

			SetLabelTextNews();
		}

		private void PictureBoxNews2_MouseEnter(object sender, EventArgs e)
		{
			var box = m_News.Find(news => news.Item1 == this.pictureBoxNews2);

			if (box == null)
				return;

			SetMainNewsImage(box.Item1.Image);
			box.Item2.Visible = true;
			box.Item2.Image = Pelvatra.Properties.Resources.bouton_orange;

			SetLabelTextNews(box);
		}

		private void PictureBoxNews1_MouseLeave(object sender, EventArgs e)
		{
			var box = m_News.Find(news => news.Item1 == this.pictureBoxNews1);

			if (box == null)
				return;

			SetMainNewsImage(SelectedBox.Item1.Image);
			box.Item2.Visible = false;
			box.Item2.Image = Pelvatra.Properties.Resources.bouton;

			SelectedBox.Item2.Visible = true;

			SetLabelTextNews();
		}

		private void PictureBoxNews1_MouseEnter(object sender, EventArgs e)
		{
			var box = m_News.Find(news => news.Item1 == this.pictureBoxNews1);

			if (box == null)
				return;

			SetMainNewsImage(box.Item1.Image);
			box.Item2.Visible = true;
			box.Item2.Image = Pelvatra.Properties.Resources.bouton_orange;

			SetLabelTextNews(box);
		}

		// Buttons
		private void PictureBxClearCache_MouseLeave(object sender, EventArgs e)
		{
			// The settings-screen buttons show artwork only while hovered; clearing the image lets
			// the settings background show through.
			this.pictureBxClearCache.Image = null;
		}

		private void PictureBxClearCache_MouseEnter(object sender, EventArgs e)
		{
			this.pictureBxClearCache.Image = Pelvatra.Properties.Resources.buttonsetting;
		}

		private void PictureBoxReparer_MouseLeave(object sender, EventArgs e)
		{
			this.pictureBoxReparer.Image = null;
		}

		private void PictureBoxReparer_MouseEnter(object sender, EventArgs e)
		{
			this.pictureBoxReparer.Image = Pelvatra.Properties.Resources.buttonsetting;
		}

		// Language
		private void CheckLang()
		{
			// The language is changed only when the file exists; a missing file leaves Lang at FR
			// and writes nothing.
			bool invalid = false;

			if (File.Exists(locationPathLang))
			{
				var curLang = File.ReadAllText(locationPathLang);

				// The code must be exactly two characters, so Contains acts as equality here.
				// Example: a file holding EN followed by a line break has length 3 and falls back
				// to FR.
				if (!string.IsNullOrEmpty(curLang) && curLang.Length == 2)
				{
					if (curLang.Contains("FR") || curLang.Contains("EN") || curLang.Contains("ES"))
					{
						SetLang(curLang);
					}
					else
					{
						invalid = true;
					}
				}
				else
				{
					invalid = true;
				}
			}

			if (invalid)
			{
				SetLang("FR");
			}
		}

		private void SetLang(string lang)
		{
			// Checked before anything is written: the client config is replaced only when it
			// already exists.
			bool isInit = File.Exists(locationPathConfigLang);

			Lang = lang;
			// Written on every call, so the choice survives a restart.
			File.WriteAllText(locationPathLang, lang);

			switch (Lang)
			{
				case "FR":
					// Reading first avoids rewriting a config that already matches the embedded
					// text.
					if (isInit
						&& File.ReadAllText(locationPathConfigLang) != Pelvatra.Properties.Resources.config_lang_fr)
					{
						File.WriteAllText(locationPathConfigLang,
							Pelvatra.Properties.Resources.config_lang_fr);
					}
					break;
				case "EN":
					if (isInit
						&& File.ReadAllText(locationPathConfigLang) != Pelvatra.Properties.Resources.config_lang_en)
					{
						File.WriteAllText(locationPathConfigLang,
							Pelvatra.Properties.Resources.config_lang_en);
					}
					break;
				case "ES":
					if (isInit
						&& File.ReadAllText(locationPathConfigLang) != Pelvatra.Properties.Resources.config_lang_es)
					{
						File.WriteAllText(locationPathConfigLang,
							Pelvatra.Properties.Resources.config_lang_es);
					}
					break;
			}
			// All flag highlights are cleared; the hover handlers then skip the active language's
			// flag, so it stays without highlight.
			pictureBoxFR.Image = null;
			pictureBoxEN.Image = null;
			pictureBoxES.Image = null;

			// Refreshes the news text for the new language from SelectedBox.
			SetLabelTextNews();
		}

		// Setting
		private void PictureBoxSetting_MouseLeave(object sender, EventArgs e)
		{
			this.pictureBoxSetting.Image = null;
		}

		private void PictureBoxSetting_MouseEnter(object sender, EventArgs e)
		{
			this.pictureBoxSetting.Image = Pelvatra.Properties.Resources.settings;
		}

		// Site
		private void PictureBoxSite_MouseLeave(object sender, EventArgs e)
		{
			this.pictureBoxSite.Image = null;
		}

		private void PictureBoxSite_MouseEnter(object sender, EventArgs e)
		{
			this.pictureBoxSite.Image = Pelvatra.Properties.Resources.site;
		}

		// Discord
		private void PictureBoxDiscord_MouseLeave(object sender, EventArgs e)
		{
			this.pictureBoxDiscord.Image = null;
		}

		private void PictureBoxDiscord_MouseEnter(object sender, EventArgs e)
		{
			this.pictureBoxDiscord.Image = Pelvatra.Properties.Resources.discord;
		}

		// Minimiser
		private void PictureBoxMinimiser_MouseLeave(object sender, EventArgs e)
		{
			this.pictureBoxMinimiser.Image = null;
		}

		private void PictureBoxMinimiser_MouseEnter(object sender, EventArgs e)
		{
			this.pictureBoxMinimiser.Image = Pelvatra.Properties.Resources.reduce;
		}

		// Close
		private void PictureBoxExit_MouseLeave(object sender, EventArgs e)
		{
			this.pictureBoxExit.Image = null;
		}

		private void PictureBoxExit_MouseEnter(object sender, EventArgs e)
		{
			this.pictureBoxExit.Image = Pelvatra.Properties.Resources.close;
		}

		// Install
		private void PictureBoxInstaller_MouseLeave(object sender, EventArgs e)
		{
			// Lang picks the localized artwork; an unexpected code leaves the current image in
			// place.
			switch (this.Lang)
			{
				case "FR":
					this.pictureBoxInstaller.Image = Pelvatra.Properties.Resources.install;
					break;
				case "EN":
					this.pictureBoxInstaller.Image = Pelvatra.Properties.Resources.install_en;
					break;
				case "ES":
					this.pictureBoxInstaller.Image = Pelvatra.Properties.Resources.install_es;
					break;
			}
		}

		private void PictureBoxInstaller_MouseEnter(object sender, EventArgs e)
		{
			switch (this.Lang)
			{
				case "FR":
					this.pictureBoxInstaller.Image = Pelvatra.Properties.Resources.install_hover;
					break;
				case "EN":
					this.pictureBoxInstaller.Image = Pelvatra.Properties.Resources.install_hover_en;
					break;
				case "ES":
					this.pictureBoxInstaller.Image = Pelvatra.Properties.Resources.install_hover_es;
					break;
			}
		}

		// Update
		private void PictureBoxMaj_MouseLeave(object sender, EventArgs e)
		{
			switch (this.Lang)
			{
				case "FR":
					this.pictureBoxMaj.Image = Pelvatra.Properties.Resources.update;
					break;
				case "EN":
					this.pictureBoxMaj.Image = Pelvatra.Properties.Resources.update_en;
					break;
				case "ES":
					this.pictureBoxMaj.Image = Pelvatra.Properties.Resources.update_es;
					break;
			}
		}

		private void PictureBoxMaj_MouseEnter(object sender, EventArgs e)
		{
			switch (this.Lang)
			{
				case "FR":
					this.pictureBoxMaj.Image = Pelvatra.Properties.Resources.update_hover;
					break;
				case "EN":
					this.pictureBoxMaj.Image = Pelvatra.Properties.Resources.update_hover_en;
					break;
				case "ES":
					this.pictureBoxMaj.Image = Pelvatra.Properties.Resources.update_hover_es;
					break;
			}
		}

		// Play
		private void PictureBoxJouer_MouseEnter(object sender, EventArgs e)
		{
			switch (this.Lang)
			{
				case "FR":
					this.pictureBoxJouer.Image = Pelvatra.Properties.Resources.play_hover;
					break;
				case "EN":
					this.pictureBoxJouer.Image = Pelvatra.Properties.Resources.play_hover_en;
					break;
				case "ES":
					this.pictureBoxJouer.Image = Pelvatra.Properties.Resources.play_hover_es;
					break;
			}
		}

		private void PictureBoxJouer_MouseLeave(object sender, EventArgs e)
		{
			switch (this.Lang)
			{
				case "FR":
					this.pictureBoxJouer.Image = Pelvatra.Properties.Resources.play;
					break;
				case "EN":
					this.pictureBoxJouer.Image = Pelvatra.Properties.Resources.play_en;
					break;
				case "ES":
					this.pictureBoxJouer.Image = Pelvatra.Properties.Resources.play_es;
					break;
			}
		}

		// ES
		private void PictureBoxES_MouseLeave(object sender, EventArgs e)
		{
			// Hover is ignored on the active language's flag, so the cleared image SetLang left
			// stays.
			if (Lang == "ES")
				return;

			this.pictureBoxES.Image = null;
		}

		private void PictureBoxES_MouseEnter(object sender, EventArgs e)
		{
			if (Lang == "ES")
				return;

			this.pictureBoxES.Image = Pelvatra.Properties.Resources.spanish;
		}

		// EN
		private void PictureBoxEN_MouseLeave(object sender, EventArgs e)
		{
			if (Lang == "EN")
				return;

			this.pictureBoxEN.Image = null;
		}

		private void PictureBoxEN_MouseEnter(object sender, EventArgs e)
		{
			if (Lang == "EN")
				return;

			this.pictureBoxEN.Image = Pelvatra.Properties.Resources.en;
		}

		// FR
		private void PictureBoxFR_MouseLeave(object sender, EventArgs e)
		{
			if (Lang == "FR")
				return;

			this.pictureBoxFR.Image = null;
		}

		private void PictureBoxFR_MouseEnter(object sender, EventArgs e)
		{
			if (Lang == "FR")
				return;

			this.pictureBoxFR.Image = Pelvatra.Properties.Resources.fr;
		}

		/// <summary>
		/// Worker loop started by Form1_Load on its own thread and polled every 2 s. Started runs
		/// the version check. DownLoad and Reparation run the service synchronously on this thread
		/// and then return to Done. After an exception, maintenance or the unavailable state is
		/// shown and the loop goes on; it ends only when that screen cannot be shown.
		/// </summary>
		public void Task()
		{
			int nbAttempt = 0;
			while (true)
			{
				try
				{
					switch (Task_State)
					{
						case State.Started:
							// Counts how many times the version check has been entered.
							nbAttempt++;
							this.Run(nbAttempt);
							break;
						case State.DownLoad:
						case State.Reparation:
							// Start
							this.Invoke(new MethodInvoker(delegate ()
							{
								this.LabelInformation.AutoSize = false;
								this.LabelInformation.Visible = true;
								this.LabelInformation.Text = "";
								this.LabelInformation.Location = new Point(20, 250);
							}));

							// Disable buttons
							DisableAllBoutons();

							// Runs synchronously on this worker thread, so the loop is blocked
							// until the service finishes; progress reaches the UI only through the
							// downloader events wired in Form1_Load.
							if (this.Task_State == State.Reparation)
								this.LauncherService.RunReparer();
							else
								this.LauncherService.Run();

							// Done is set before completion is raised, so click handlers accept
							// new work afterwards; the completion handler ignores events only in
							// Started.
							this.SetStateTask(State.Done);

							// Refresh lang
							this.Invoke(new MethodInvoker(delegate () { this.SetLang(Lang); }));

							// Done
							this.LauncherService.Downloader.RaiseEventCompleted();

							break;
					}

					// Idle passes in Done just sleep, so a click that sets DownLoad or Reparation
					// is picked up within 2 s.
					Thread.Sleep(2000);
				}
				catch (Exception e)
				{
					try
					{
					// The probe runs here on the worker thread, so its network wait does not
					// freeze the window; only the screen change is marshalled.
					if (this.IsLauncherInMaintenance())
					{
						if (this.InvokeRequired)
							this.Invoke(new MethodInvoker(delegate ()
							{
								this.ShowMaintenanceState();
							}));
						else
							this.ShowMaintenanceState();

						// Both screens set Done, so after continue the loop idles until a click.
						continue;
					}

					if (this.InvokeRequired)
						this.Invoke(new MethodInvoker(delegate ()
						{
							this.ShowLauncherUnavailableState();
						}));
					else
						this.ShowLauncherUnavailableState();

					continue;
						}
					catch
					{
						// Shown in French whatever Lang is.
						DisplayNotification("Information", "Une erreur est survenue ! Veuillez relancer l'Updater, si le problème persiste contactez un membre de l'équipe via le support sur notre site.", false);
					}

					break;
				}
			}
		}

		/// <summary>
		/// Rotation loop started once by Run on a background thread: each loaded item in turn
		/// becomes SelectedBox, fills the background and shows its marker for 7 s; with no items it
		/// rechecks every 5 s.
		/// </summary>
		public void ChangePicture()
		{
			while (true)
			{
				if (m_News.Count == 0)
				{
					Thread.Sleep(5000);
				}
				else
				{
					foreach (var box in m_News)
					{
						SelectedBox = box;

						this.Invoke(new MethodInvoker(delegate ()
						{
							this.SetMainNewsImage(box.Item1.Image);
						}));

						OnOffSelectedPicture(box.Item2, true);
						Thread.Sleep(7000);
						OnOffSelectedPicture(box.Item2, false);
					}
				}
			}
		}

		/// <summary>
		/// Turning on resets the marker to the plain image, in case a hover left it orange.
		/// Visibility and the label change only while the main view is up, so the rotation does not
		/// reveal news over the settings screen.
		/// </summary>
		private void OnOffSelectedPicture(PictureBox box, bool flag)
		{
			this.Invoke(new MethodInvoker(delegate ()
			{
				if (flag)
					box.Image = Pelvatra.Properties.Resources.bouton;

				if (pictureBoxFond.Visible)
				{
					box.Visible = flag;
					labelTextNews.Visible = flag;
					SetLabelTextNews();
				}
			}));
		}

		private void SetLabelTextNews(Tuple<PictureBox, PictureBox, string, string, string> box)
		{
			// Item3, Item4 and Item5 hold the FR, EN and ES text; a null box or unknown Lang
			// leaves the label as it is.
			if (box == null)
				return;

			switch (this.Lang)
			{
				case "FR":
					labelTextNews.Text = box.Item3;
					break;
				case "EN":
					labelTextNews.Text = box.Item4;
					break;
				case "ES":
					labelTextNews.Text = box.Item5;
					break;
			}
		}

		private void SetLabelTextNews()
		{
			// Null until the first news item has loaded.
			if (SelectedBox == null)
				return;

			switch (this.Lang)
			{
				case "FR":
					labelTextNews.Text = SelectedBox.Item3;
					break;
				case "EN":
					labelTextNews.Text = SelectedBox.Item4;
					break;
				case "ES":
					labelTextNews.Text = SelectedBox.Item5;
					break;
			}
		}

		private string GetMaintenanceMessage()
		{
			// Any Lang other than EN or ES gets the French text; the two messages below follow the
			// same rule.
			switch (this.Lang)
			{
				case "EN":
					return "The launcher is currently under maintenance. Please try again later.";
				case "ES":
					return "El launcher está actualmente en mantenimiento. Inténtalo de nuevo más tarde.";
				default:
					return "Le launcher est actuellement en maintenance, veuillez réessayer plus tard.";
			}
		}

		private string GetLauncherDownPlayableMessage()
		{
			switch (this.Lang)
			{
				case "EN":
					return "Pelvatra launcher seems to be having issues. You can still play.";
				case "ES":
					return "El launcher de Pelvatra parece tener problemas. Puedes seguir jugando.";
				default:
					return "Le launcher Pelvatra semble rencontrer des problèmes. Vous pouvez continuer à jouer.";
			}
		}

		private string GetLauncherDownBlockedMessage()
		{
			switch (this.Lang)
			{
				case "EN":
					return "The launcher is currently unavailable and your client is not installed. Please try again later.";
				case "ES":
					return "El launcher no está disponible actualmente y tu cliente no está instalado. Inténtalo de nuevo más tarde.";
				default:
					return "Le launcher est actuellement indisponible et votre client n'est pas installé. Veuillez réessayer plus tard.";
			}
		}

		private bool LocalGameExists()
		{
			try
			{
				// Any exception from the path test counts as not installed.
				return File.Exists(this.currentPath + this.locationPathDofus);
			}
			catch
			{
				return false;
			}
		}

		private bool IsLauncherInMaintenance()
		{
			try
			{
				// Trailing slashes are trimmed so the path joins with a single slash; the tick
				// count makes each URL distinct, so no cache answers for the server.
				string maintenanceUrl = this.LinkHost.TrimEnd('/') + "/PelvatraRetroClient/Maintenance?nocache=" + DateTime.Now.Ticks;
				var request = (HttpWebRequest)WebRequest.Create(maintenanceUrl);
				request.Method = "GET";
				// Short timeouts keep a slow host from delaying the error screens by more than a
				// few seconds; a null Proxy skips proxy lookup.
				request.Timeout = 3500;
				request.ReadWriteTimeout = 3500;
				request.Proxy = null;
				request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
				request.UserAgent = "GarlaRia/maintenance-check";

				using (var response = (HttpWebResponse)request.GetResponse())
				{
					// Le dossier de maintenance est actif (200 HTTP, même si index.html vide ou 204).
					return response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent;
				}
			}
			catch (WebException wex)
			{
				// Non-success statuses arrive as WebException. 401 and 403 also count as
				// maintenance; 404 and every other failure, including timeouts with no response,
				// count as open.
				using (var response = wex.Response as HttpWebResponse)
				{
					// 404 = dossier de maintenance absent : pas de blocage.
					if (response != null && response.StatusCode == HttpStatusCode.NotFound)
						return false;

					if (response != null && (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized))
						return true;

					return false;
				}
			}
			catch
			{
				return false;
			}
		}


		private Font GetSafeUiFont(float size, FontStyle style)
		{
			try
			{
				// Uses the first private font family when one is loaded; any failure falls back to
				// Segoe UI.
				if (this.PrivateFonts != null && this.PrivateFonts.Families != null && this.PrivateFonts.Families.Length > 0)
					return new Font(this.PrivateFonts.Families[0], size, style);
			}
			catch
			{
			}

			return new Font("Segoe UI", size, style);
		}

		private void ShowNewsStatusMessage(string message)
		{
			// Re-enters itself on the UI thread when called from the worker.
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(delegate ()
				{
					this.ShowNewsStatusMessage(message);
				}));
				return;
			}

			this.LabelInformation.Visible = false;
			this.LabelInformation.Enabled = false;

			this.labelTextNews.Parent = this.pictureBoxNEWS;
			this.labelTextNews.Text = message;
			this.labelTextNews.ForeColor = Color.White;
			this.labelTextNews.BackColor = Color.Transparent;
			this.labelTextNews.Font = this.GetSafeUiFont(14f, FontStyle.Bold);
			this.labelTextNews.TextAlign = ContentAlignment.MiddleCenter;
			this.labelTextNews.AutoSize = false;
			this.labelTextNews.Left = 0;
			this.labelTextNews.Width = this.pictureBoxNEWS.Width;
			this.labelTextNews.Height = 42;
			// Spans the strip, text centred, and starts 36 px above its middle, clamped at 0; for
			// a 120 px strip the label top is 24.
			this.labelTextNews.Top = Math.Max(0, (this.pictureBoxNEWS.Height / 2) - 36);
			this.labelTextNews.Visible = true;
			this.labelTextNews.BringToFront();
		}

		private void ShowMaintenanceState()
		{
			// Done stops the worker from retrying; the action buttons and the progress bar are
			// hidden, so only the message remains.
			this.SetStateTask(State.Done);
			this.HideDownloadProgressBar();
			this.DisableAllBoutons();
			this.pictureBoxInstaller.Visible = false;
			this.pictureBoxMaj.Visible = false;
			this.pictureBoxJouer.Visible = false;
			this.LabelInformation.Visible = false;
			this.ShowNewsStatusMessage(this.GetMaintenanceMessage());
		}

		private void ShowLauncherUnavailableState()
		{
			this.SetStateTask(State.Done);
			this.HideDownloadProgressBar();
			this.DisableAllBoutons();

			// An installed client can still be played without the server; otherwise the user is
			// blocked and told through a modal notification.
			if (this.LocalGameExists())
			{
				this.ShowNewsStatusMessage(this.GetLauncherDownPlayableMessage());
				// The French text is posted first and overwritten for EN or ES.
				this.SetLabelInformation("Votre client est à jour.");
				if (this.Lang == "EN") this.SetLabelInformation("Your client is up to date.");
				if (this.Lang == "ES") this.SetLabelInformation("Su cliente está al día.");
				this.EnableBoutonJouer(true);
			}
			else
			{
				this.ShowNewsStatusMessage(this.GetLauncherDownBlockedMessage());
				DisplayNotification("Information", "Une erreur est survenue ! Veuillez relancer l'Updater, si le problème persiste contactez un membre de l'équipe via le support sur notre site.", false);
			}
		}

		public void Run(int attempt)
		{
			// Guards against a second entry once the state has moved on.
			if (this.Task_State != State.Started)
				return;

			// Get local version
			int localVersion = this.GetVersionLocal();
			string str = "";

			try
			{
				// Checked before the remote version is read, so a maintenance screen wins even
				// when the version line is reachable.
				if (this.IsLauncherInMaintenance())
				{
					this.Invoke(new MethodInvoker(this.ShowMaintenanceState));
					return;
				}

				// Get remote version
				using (var wc = new WebClient())
				{
					wc.Encoding = Encoding.UTF8;
					// The remote line is comma-separated with CRLF removed: version, size, Discord
					// link, then three news groups of link, image name, FR, EN and ES text. With
					// fewer than 18 fields indexing throws and the catch below picks the error
					// screen; texts cannot hold commas.
					string[] remoteInfo = wc.DownloadString(LauncherService.Downloader.Configuration.VersionHostName).Replace("\r\n", "").Split(',');
					LauncherService.versionRemote = Convert.ToInt32(remoteInfo[0]);
					LauncherService.Downloader.Size = Convert.ToInt64(remoteInfo[1]);
					this.ChangeLinkDiscord(remoteInfo[2]);
					// Cleared before refilling; each EnableNews call runs synchronously on the UI
					// thread and adds its item only if the image loads.
					this.m_News.Clear();
					// Only the first group passes applyImage, so it becomes the selected news and
					// sets the background.
					EnableNews(this.pictureBoxNews1, this.pictureBoxNewsSelected1, remoteInfo[3], remoteInfo[4], remoteInfo[5], remoteInfo[6], remoteInfo[7], true);
					EnableNews(this.pictureBoxNews2, this.pictureBoxNewsSelected2, remoteInfo[8], remoteInfo[9], remoteInfo[10], remoteInfo[11], remoteInfo[12]);
					EnableNews(this.pictureBoxNews3, this.pictureBoxNewsSelected3, remoteInfo[13], remoteInfo[14], remoteInfo[15], remoteInfo[16], remoteInfo[17]);
				}

				// The news rotation starts once, after m_News is filled, on a background thread so
				// that it does not keep the process alive once the window is closed.
				if (this.Thread_News == null)
				{
					this.Thread_News = new Thread(new ThreadStart(this.ChangePicture));
					this.Thread_News.IsBackground = true;
					this.Thread_News.Start();
				}

				// Done is set before the buttons appear, so the first click is accepted.
				this.SetStateTask(State.Done);

				// New Version ?
				if (localVersion == 0)
				{
					this.EnableBoutonInstaller(true);
				}
				else if (LauncherService.versionRemote > localVersion)
				{
					LauncherService.IsUptade = true;
					this.EnableBoutonMaj(true);
				}
				else
				{
					// Else
					str = "Votre client est à jour.";
					switch (this.Lang)
					{
						case "EN":
							str = "Your client is up to date.";
							break;
						case "ES":
							str = "Su cliente está al día.";
							break;
					}
					this.SetLabelInformation(str);
					this.EnableBoutonJouer(true);
					// Done if version up to date
					LauncherService.Downloader.RaiseEventCompleted();
				}
			}
			catch (Exception e)
			{
				// Any failure in the check, including a malformed remote line, becomes one of the
				// two error screens after probing the host again.
				if (this.IsLauncherInMaintenance())
				{
					this.Invoke(new MethodInvoker(this.ShowMaintenanceState));
				}
				else
				{
					this.Invoke(new MethodInvoker(this.ShowLauncherUnavailableState));
				}
			}
		}

		private void Form1_Load(object sender, EventArgs e)
		{
			// Every remote URL comes from LinkHost and the local game and version paths from
			// currentPath; GetVersionLocal reads the PathVersion set here, so this object must
			// exist before Run.
			LauncherService = new LauncherService()
			{
				PathLauncher = currentPath,
				Downloader = new DownloaderService(new DownloaderConfiguration()
				{
					VersionHostName = this.LinkHost + "/PelvatraRetroClient/data.info",
					ChecksumHostName = this.LinkHost + "/PelvatraRetroClient/checksumMd5.ch",
					DownloadHostName = this.LinkHost + "/PelvatraRetroClient/app/",
					FullInstallZipUrl = this.LinkHost + "/PelvatraRetroClient/app.zip",
					PackManifestUrl = this.LinkHost + "/PelvatraRetroClient/pack_manifest.json",
					PackDownloadHostName = this.LinkHost + "/PelvatraRetroClient/packs/",
					PathGame = this.currentPath + @"app\",
					PathVersion = this.currentPath + @"version.info",
				}),
			};
			// Each handler below marshals to the UI thread with Invoke before touching controls.
			LauncherService.Downloader.DownloadStarting += new EventHandler(Downloader_DownloadStarting);
			LauncherService.Downloader.DownloadSpeedChanged += new EventHandler(Downloader_DownloadSpeedChanged);
			LauncherService.Downloader.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Downloader_DownloadProgressChanged);
			LauncherService.Downloader.DownloadCompleted += new EventHandler(Downloader_DownloadCompleted);
			LauncherService.Downloader.CheckFileChanged += new EventHandler(Downloader_CheckFileChanged);
			// Set before the thread starts so its first pass runs the version check.
			Task_State = State.Started;
			Thread_Task = new Thread(new ThreadStart(this.Task));
			Thread_Task.Start();
		}

		#region DiscordRPC

		private void EnableDiscordRpc()
		{
			if (this.discordRpcTimestamp == null)
			{
				this.discordRpcTimestamp = Timestamps.Now;
			}

			if (this.client == null || this.client.IsDisposed)
			{
				this.client = new DiscordRpcClient("DISCORD_APPLICATION_ID");
				this.client.Logger = new ConsoleLogger() { Level = LogLevel.Warning };
			}

			// An initialize failure is ignored; the presence is then skipped and the timer tries
			// again.
			try
			{
				if (!this.client.IsInitialized)
				{
					this.client.Initialize();
				}
			}
			catch
			{
			}

			this.ApplyDiscordPresence();
			this.StartDiscordRpcRefreshTimer();
		}

		private void StartDiscordRpcRefreshTimer()
		{
			// Created once; later calls leave the running timer alone.
			if (this.discordRpcTimer != null)
				return;

			this.discordRpcTimer = new System.Windows.Forms.Timer();
			// Petit refresh léger : si Discord relance ou rate un update, Pelvatra repose directement
			// sa présence sans attendre que l'updater soit relancé.
			this.discordRpcTimer.Interval = 10000;
			this.discordRpcTimer.Tick += DiscordRpcTimer_Tick;
			this.discordRpcTimer.Start();
		}

		private void DiscordRpcTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				// Recreates a disposed client, which is why the timer is stopped before the client
				// is disposed on close.
				if (this.client == null || this.client.IsDisposed)
				{
					this.client = new DiscordRpcClient("DISCORD_APPLICATION_ID");
					this.client.Logger = new ConsoleLogger() { Level = LogLevel.Warning };
				}

				if (!this.client.IsInitialized)
				{
					this.client.Initialize();
				}

				this.ApplyDiscordPresence();
			}
			catch
			{
			}
		}

		private void ApplyDiscordPresence()
		{
			// Nothing is sent until the client is initialized; the 10 s timer repeats the call.
			if (this.client == null || this.client.IsDisposed || !this.client.IsInitialized)
				return;

			// The second button's URL follows DiscordLink, so ChangeLinkDiscord re-applies the
			// presence when the remote line changes it.
			this.client.SetPresence(new RichPresence()
			{
				Details = "\U0001F7E6 Modernité 2.73 ✨",
				State = "\U0001F7E8 Nostalgie Retro 1.29 \U0001F9ED",
				Assets = new Assets()
				{
					LargeImageKey = "logo",
					LargeImageText = "Serveur Dofus 2.73✨ Gameplay rétro 1.29 \U0001F9ED",
					SmallImageKey = "dof",
					SmallImageText = "⚔\uFE0F Dofus 2.73 GP retro"
				},
				Timestamps = this.discordRpcTimestamp ?? Timestamps.Now,
				Buttons = new[]
				{
					new DiscordRPC.Button { Label = "\U0001F310 Rejoindre Pelvatra", Url = "https://www.launcher-site.example" },
					new DiscordRPC.Button { Label = "\U0001F4AC Notre Discord", Url = this.DiscordLink ?? "" }
				}
			});
		}

		#endregion

		private void Form1_KeyDown(object sender, KeyEventArgs e)
		{
			// Multi-instance shortcut, accepted only while idle and with Ctrl held on a keypad
			// key.
			if (this.Task_State != State.Done || !e.Control || !e.KeyCode.ToString().Contains("NumPad"))
				return;

			int intNbNewDofus;
			// Key names run "NumPad0" to "NumPad9", and Substring(6) keeps the digit: NumPad3 asks
			// for 3 more instances. NumPad0 is rejected below, as is a missing client.
			var isInt = int.TryParse(e.KeyCode.ToString().Substring(6), out intNbNewDofus);

			if (!isInt || intNbNewDofus <= 0 || !File.Exists(this.currentPath + locationPathDofus))
				return;

			var nbDofusInit = Process.GetProcessesByName("Dofus").Count();
			var nbDofusToReach = nbDofusInit + intNbNewDofus;

			// Counts by process name, so clients started elsewhere count too, and starts no more
			// than the number asked for. The loop runs on the UI thread and blocks it 1.5 s per start.
			for (int nbStarted = 0; nbStarted < intNbNewDofus && Process.GetProcessesByName("Dofus").Count() < nbDofusToReach; nbStarted++)
			{
				Process.Start(this.currentPath + locationPathDofus);
				Thread.Sleep(1500);
			}
		}

		/// <summary>
		/// Gère le déplacement de la fenêtre
		/// </summary>
		private void Pelvatra_MouseMove(object sender, MouseEventArgs e)
		{
			if (ActiveDragged)
			{
				// e.X and e.Y are relative to the form, so the window moves by the cursor's drift
				// from where it was pressed. Example: pressed at (100, 40), cursor now at (130,
				// 45), the form moves 30 px right and 5 px down.
				point.X = Location.X + (e.X - MouseDownX);
				point.Y = Location.Y + (e.Y - MouseDownY);
				Location = point;
			}
		}

		/// <summary>
		/// Dés que le bouton relaché
		/// </summary>
		private void Pelvatra_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && ActiveDragged == true)
			{
				ActiveDragged = false;
			}
		}

		/// <summary>
		/// Dés qu'on clique dans l'application
		/// </summary>
		private void Pelvatra_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				ActiveDragged = true;
				MouseDownX = e.X;
				MouseDownY = e.Y;
			}
		}

		/// <summary>
		/// Appel du lien discord dans le navigateur
		/// </summary>
		private void pictureBoxDiscord_Click(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(DiscordLink))
				OpenWebLink(DiscordLink);
		}

		/// <summary>
		/// Appel du lien du site web dans le navigateur
		/// </summary>
		private void pictureBoxSite_Click(object sender, EventArgs e)
		{
			// Opens WebLink directly, without the http and https filter in OpenWebLink.
			Process.Start(this.WebLink);
		}

		/// <summary>
		/// Réparer le client
		/// </summary>
		public void Reparer(Form form)
		{
			//Effectue une vérification sur les fichiers locaux et réparer au version distante

			// Reset progress
			this.ResetDownloadProgressState();

			// Disable buttons
			this.DisableAllBoutons();

			// Update Task_State in State.Reparation
			this.SetStateTask(State.Reparation);

			// Close Parameters view
			if (!this.pictureBoxFond.Visible)
				this.pictureBoxSetting_Click(null, null);

			// Kill dofus process
			KillProcessByName("Dofus", false);
		}

		/// <summary>
		/// Vider le cache
		/// </summary>
		public void ViderCache(Form form)
		{
			// Close Parameters view
			if (!pictureBoxFond.Visible)
				pictureBoxSetting_Click(null, null);

			// Kill dofus process
			KillProcessByName("Dofus", false);

			// Bin Dofus cache
			string cachePath = Environment.ExpandEnvironmentVariables("%AppData%");

			// Removes files and folders directly under the roaming AppData folder whose full path
			// contains the filter text, folders recursively; the client processes were killed
			// first so nothing holds them open.
			foreach (var file in Directory.GetFiles(cachePath).Where(x => x.Contains("Dofus")))
			{
				File.Delete(file);
			}

			foreach (var directory in Directory.GetDirectories(cachePath).Where(x => x.Contains("Dofus")))
			{
				Directory.Delete(directory, true);
			}
		}

		/// <summary>
		/// Appel du processus de Dofus
		/// </summary>
		private void pictureBoxJouer_Click(object sender, EventArgs e)
		{
			string dofusExePath = this.currentPath + this.locationPathDofus;

			if (!File.Exists(dofusExePath))
			{
				// Sécurité : si le client est absent, le launcher lance automatiquement
				// une réparation au lieu de lancer un client invalide.
				DisplayNotification("Information", "Le client est incomplet. Réparation automatique en cours...", false);

				// A repair only starts when nothing else runs. Reparer leaves the window on its
				// main view.
				if (this.Task_State == State.Done)
					this.Reparer(this);

				return;
			}

			// The client starts as a separate process and the launcher keeps running.
			Process.Start(dofusExePath, string.Empty);
		}

		/// <summary>
		/// Appel de la méthode d'installation de Dofus
		/// </summary>
		private void pictureBoxInstaller_Click(object sender, EventArgs e)
		{
			// Install is accepted only in Done; setting DownLoad hands the work to the worker,
			// which picks it up on its next poll.
			if (this.Task_State != State.Done)
				return;

			// Clears the previous run's floor so the new progress can start from 0.
			this.ResetDownloadProgressState();

			// Update Task_State in State.DownLoad
			this.Task_State = State.DownLoad;

			// Disable buttons
			this.EnableBoutonInstaller(false);
		}

		/// <summary>
		/// Appel de la méthode de mise à jour de Dofus
		/// </summary>
		private void pictureBoxMaj_Click(object sender, EventArgs e)
		{
			// Same gate as install; client processes are then killed and awaited before the update
			// replaces files.
			if (this.Task_State != State.Done)
				return;

			this.ResetDownloadProgressState();

			// Update Task_State in State.DownLoad
			this.Task_State = State.DownLoad;

			// Kill dofus process
			KillProcessByName("Dofus", false);

			// Disable buttons
			this.EnableBoutonMaj(false);
		}

		/// <summary>
		/// Minimiser la fenêtre
		/// </summary>
		private void pictureBoxMinimiser_Click(object sender, EventArgs e)
		{
			// Minimising hides the window and shows the tray icon; a double-click on the icon
			// reverses both.
			this.WindowState = FormWindowState.Minimized;
			this.notifyIcon.Visible = true;
			this.Hide();
			string str = "Est maintenant réduit dans la zone de notification, vous pouvez à tout moment l'ouvrir à nouveau en double cliquant sur l'icône.";
			switch (this.Lang)
			{
				case "EN":
					str = "Is now minimized in the notification area, you can open it again at any time by double clicking on the icon.";
					break;
				case "ES":
					str = "Ahora está minimizado en el área de notificación, puede volver a abrirlo en cualquier momento haciendo doble clic en el icono.";
					break;
			}
			// 4000 ms balloon with the localized text chosen above, French by default.
			this.notifyIcon.ShowBalloonTip(4000, "Pelvatra Launcher", str, ToolTipIcon.Info);

		}

		/// <summary>
		/// Réouvrir la fenetre
		/// </summary>
		private void NotifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			this.notifyIcon.Visible = false;
			this.Show();
			this.WindowState = FormWindowState.Normal;
		}

		/// <summary>
		/// Fermer Pelvatra
		/// </summary>
		private void pictureBoxExit_Click(object sender, EventArgs e)
		{
			// Kills processes with the launcher's name and exits; FormClosed does the same after
			// releasing Discord.
			KillProcessByName("Pelvatra Retro");
			Application.Exit();
		}

		/// <summary>
		/// Libérer la présence Discord et fermer l'application
		/// </summary>
		private void Form1_FormClosed(object sender, FormClosedEventArgs e)
		{
			// The timer is stopped first, because its tick would recreate a disposed client.
			if (this.discordRpcTimer != null)
			{
				this.discordRpcTimer.Stop();
				this.discordRpcTimer.Dispose();
				this.discordRpcTimer = null;
			}

			if (this.client != null && !this.client.IsDisposed)
			{
				try
				{
					// ClearPresence errors are ignored so disposal and exit still happen.
					this.client.ClearPresence();
				}
				catch
				{
				}

				this.client.Dispose();
			}

			// Kill updater process
			KillProcessByName("Pelvatra Retro");
			Application.Exit();
		}

		#endregion

		#region Downloader

		private void Downloader_DownloadStarting(object sender, EventArgs e)
		{
			this.Invoke(new MethodInvoker(delegate ()
			{
				// The service passes the file count as the sender, boxed as an int; maxSize is the
				// announced size in KB.
				this.maxFileCount = (int)sender;
				this.currentFileCount = this.LauncherService.Downloader.FilesDownloaded;
				this.maxSize = LauncherService.Downloader.Size / 1024;
				this.MinSizeAlreadyDownloaded = 0;
				this.MaxPourcentage = 0;
				this.m_Speed.Clear();
				// Restarts the bar from 0, since its Progress setter refuses to lower the value.
				this.ResetDownloadProgressState();
				this.ShowDownloadProgressBar();
				this.UpdateDownloadProgressBar(0, string.Empty, true);
			}));
		}
		private void ResetDownloadProgressState()
		{
			// The speed sample fields are not cleared here; the next speed event resets them
			// because the stored total becomes 0 here.
			this.lastDownloadPercent = -1;
			this.lastDisplayedDownloadedBytes = 0;
			this.lastDisplayedTotalBytes = 0;
			this.currentProgressPhase = string.Empty;
			this.currentProgressStage = 0;
			this.lastProgressKey = string.Empty;
			this.lastProgressDetail = string.Empty;
			this.lastProgressPercent = 0;

			if (this.downloadProgressBar != null)
				this.downloadProgressBar.ResetProgress();
		}
		private void InitializeDownloadProgressBar()
		{
			// Later calls return at once and keep the existing bar.
			if (this.downloadProgressBar != null)
				return;

			this.downloadProgressBar = new RoundedDownloadProgressBar();
			this.downloadProgressBar.Parent = this.pictureBoxFond;
			this.downloadProgressBar.BackColor = Color.Transparent;
			this.downloadProgressBar.Size = this.GetDownloadProgressBarSize();
			this.downloadProgressBar.Location = this.GetDownloadProgressBarLocation();
			this.downloadProgressBar.Visible = false;
			this.downloadProgressBar.Progress = 0;
			this.downloadProgressBar.Text = string.Empty;
			this.downloadProgressBar.BringToFront();
		}

		private Size GetDownloadProgressBarSize()
		{
			// Fixed 450 px wide; at least 36 px high, taller when the install button is.
			int width = 450;
			int height = Math.Max(pictureBoxInstaller.Height, 36);
			return new Size(width, height);
		}

		private Point GetDownloadProgressBarLocation()
		{
			// Takes the install button's spot, since the bar replaces that button during a run.
			return pictureBoxInstaller.Location;
		}

		private void ShowDownloadProgressBar()
		{
			this.LabelInformation.Text = "";
			this.LabelInformation.Visible = false;

			this.pictureBoxInstaller.Visible = false;
			this.pictureBoxInstaller.Enabled = false;

			if (this.downloadProgressBar == null)
				this.InitializeDownloadProgressBar();

			// Parent, size and place are reapplied on each show so the bar follows the install
			// button's current size and position.
			this.downloadProgressBar.Parent = this.pictureBoxFond;
			this.downloadProgressBar.Size = this.GetDownloadProgressBarSize();
			this.downloadProgressBar.Location = this.GetDownloadProgressBarLocation();
			this.downloadProgressBar.Visible = true;
			this.downloadProgressBar.BringToFront();
		}

		private void HideDownloadProgressBar()
		{
			if (this.downloadProgressBar != null)
				this.downloadProgressBar.Visible = false;
		}

		private void UpdateDownloadProgressBar(int percent, string text, bool reset = false)
		{
			if (this.downloadProgressBar == null)
				this.InitializeDownloadProgressBar();

			// Clamped to 0..100 before anything else.
			percent = Math.Max(0, Math.Min(100, percent));

			// reset clears the stored floor and the bar; otherwise a lower value is raised to the
			// last one, so last 40 and new 35 shows 40.
			if (reset)
			{
				this.lastDownloadPercent = -1;
				this.lastDisplayedDownloadedBytes = 0;
				this.lastDisplayedTotalBytes = 0;
				this.currentProgressPhase = string.Empty;
				this.currentProgressStage = 0;
				this.lastProgressKey = string.Empty;
				this.lastProgressDetail = string.Empty;
				this.lastProgressPercent = 0;
				this.downloadProgressBar.ResetProgress();
			}
			else if (this.lastDownloadPercent >= 0 && percent < this.lastDownloadPercent)
			{
				percent = this.lastDownloadPercent;
			}

			// The control also refuses a lower value itself, so only a reset brings it back down.
			this.downloadProgressBar.Progress = percent;
			this.downloadProgressBar.Text = text;

			if (percent != this.lastDownloadPercent)
				this.lastDownloadPercent = percent;

			this.downloadProgressBar.Invalidate();
		}

		private void Downloader_DownloadSpeedChanged(object sender, EventArgs e)
		{
			// Ignored during the version check; sender carries the downloader's figures as
			// strings.
			if (sender == null || this.Task_State == State.Started)
				return;

			this.Invoke(new MethodInvoker(delegate ()
			{
				// [Size, Percent, DownloadSpeed, SizeAlreadyDownloaded]
				var fileInfo = (List<string>)sender;

			// A later phase already on the bar wins over download figures.
			int downloadPhaseStage = this.GetProgressStage("Téléchargement");
			if (this.currentProgressStage > downloadPhaseStage)
				return;

			this.currentProgressStage = downloadPhaseStage;
			this.currentProgressPhase = "DOWNLOAD";
			// Clearing the stored key stops a language change from replacing the speed text with a
			// phase label.
			this.lastProgressKey = string.Empty;
			this.lastProgressDetail = string.Empty;

			long size = long.Parse(fileInfo[0]);
			double speedKb = double.Parse(fileInfo[2]);
			// The downloaded-bytes field is optional; without it the downloader's own counter is
			// used.
			long sizeAlreadyDownloaded = fileInfo.Count >= 4 ? long.Parse(fileInfo[3]) : this.LauncherService.Downloader.SizeAlreadyDownloaded;

			// A missing total falls back to the service size, at least 1 byte, so the percent
			// division cannot divide by zero.
			if (size <= 0)
				size = Math.Max(1, this.LauncherService.Downloader.Size);

			sizeAlreadyDownloaded = Math.Max(0, Math.Min(sizeAlreadyDownloaded, size));

			if (this.lastDisplayedTotalBytes != size)
			{
				// A first total, or one below the bytes already shown, restarts the byte and speed
				// history; a larger total keeps it.
				if (this.lastDisplayedTotalBytes == 0 || size < this.lastDisplayedDownloadedBytes)
				{
					this.lastDisplayedDownloadedBytes = 0;
					this.lastSpeedCalcBytes = 0;
					this.lastSpeedCalcTime = DateTime.MinValue;
					this.lastDisplayedSpeedKb = 0;
				}

				this.lastDisplayedTotalBytes = size;
			}

			// The shown byte count does not go down.
			if (sizeAlreadyDownloaded < this.lastDisplayedDownloadedBytes)
				sizeAlreadyDownloaded = this.lastDisplayedDownloadedBytes;

			DateTime now = DateTime.UtcNow;
			double displaySpeedKb = speedKb;

			// Lissage robuste : au lieu de se baser seulement sur le delta d'une seule période d'affichage,
			// on calcule une vitesse moyenne depuis le dernier point affiché. Quand le réseau coupe
			// légèrement, le dernier débit utile reste affiché quelques secondes au lieu de tomber à 0.
			if (this.lastSpeedCalcTime != DateTime.MinValue)
			{
				// Speed is averaged from the bytes since the previous event. Example: 2,097,152
				// bytes in 0.5 s is 2048 KB over 0.5 s, so 4096 KB/s. Elapsed time is floored at 1
				// ms.
				long deltaBytes = sizeAlreadyDownloaded - this.lastSpeedCalcBytes;
				double elapsedSeconds = Math.Max(0.001, (now - this.lastSpeedCalcTime).TotalSeconds);

				if (deltaBytes > 0)
				{
					displaySpeedKb = (deltaBytes / 1024.0) / elapsedSeconds;
				}
				else if (speedKb <= 0 && this.lastDisplayedSpeedKb > 0 && (now - this.lastSpeedCalcTime).TotalSeconds < 3.0)
				{
					// No new bytes, no reported speed and less than 3 s since the last sample keep
					// the last shown speed.
					displaySpeedKb = this.lastDisplayedSpeedKb;
				}
			}

			if (displaySpeedKb > 0)
			{
				this.lastDisplayedSpeedKb = displaySpeedKb;
			}
			else if (this.lastDisplayedSpeedKb > 0 && sizeAlreadyDownloaded < size)
			{
				// While bytes remain, a zero speed is replaced with the last positive one whatever
				// the time gap.
				displaySpeedKb = this.lastDisplayedSpeedKb;
			}

			this.lastSpeedCalcBytes = sizeAlreadyDownloaded;
			this.lastSpeedCalcTime = now;
			this.lastDisplayedDownloadedBytes = sizeAlreadyDownloaded;

			// Integer percent of bytes: 52,428,800 of 209,715,200 gives 25.
			int percent = (int)Math.Max(0, Math.Min(100, (sizeAlreadyDownloaded * 100) / size));

			// Empêche les petites variations de la jauge de recalculer vers le bas en cours de téléchargement.
			if (this.lastDownloadPercent >= 0 && percent < this.lastDownloadPercent)
				percent = this.lastDownloadPercent;

			double currentMb = sizeAlreadyDownloaded / 1024.0 / 1024.0;
			// Sizes use 1024-based megabytes with one decimal below 100 and whole numbers from
			// 100: 45.67 shows 45.7, 150.4 shows 150. The total is at least 0.1.
			double totalMb = Math.Max(0.1, size / 1024.0 / 1024.0);
			string currentMbText = currentMb < 100 ? currentMb.ToString("0.0") : currentMb.ToString("0");
			string totalMbText = totalMb < 100 ? totalMb.ToString("0.0") : totalMb.ToString("0");
			// Speed divides KB/s by 1000, so 4096 KB/s shows 4.1.
			string speedMbText = (displaySpeedKb / 1000.0).ToString("0.0");
			// French uses Mo; EN and ES share the same layout with MB.
			string text = string.Format("{0}%  •  {1} Mo/s  •  {2} / {3} Mo", percent, speedMbText, currentMbText, totalMbText);

			switch (this.Lang)
			{
				case "EN":
					text = string.Format("{0}%  •  {1} MB/s  •  {2} / {3} MB", percent, speedMbText, currentMbText, totalMbText);
					break;
				case "ES":
					text = string.Format("{0}%  •  {1} MB/s  •  {2} / {3} MB", percent, speedMbText, currentMbText, totalMbText);
					break;
			}

				this.ShowDownloadProgressBar();
				this.UpdateDownloadProgressBar(percent, text);
			}));
		}

		private void Downloader_DownloadProgressChanged(object sender, EventArgs e)
		{
			// Counts finished files outside the version check.
			if (this.Task_State == State.Started)
				return;

			this.Invoke(new MethodInvoker(delegate ()
			{
				this.currentFileCount++;
			}));
		}
		private void Downloader_DownloadCompleted(object sender, EventArgs e)
		{
			// Running
			if (this.Task_State == State.Started)
				return;

			this.Invoke(new MethodInvoker(delegate ()
			{
				// Replaces the bar with Play and the localized up-to-date message.
				this.HideDownloadProgressBar();
				this.pictureBoxJouer.Enabled = true;
				this.pictureBoxJouer.Visible = true;
				this.LabelInformation.Visible = true;
				this.LabelInformation.AutoSize = true;

				switch (this.Lang)
				{
					case "FR":
						SetLabelInformation("Votre client est à jour.");
						this.pictureBoxJouer.Image = Pelvatra.Properties.Resources.play;
						break;
					case "EN":
						SetLabelInformation("Your client is up to date.");
						this.pictureBoxJouer.Image = Pelvatra.Properties.Resources.play_en;
						break;
					case "ES":
						SetLabelInformation("Su cliente está al día.");
						this.pictureBoxJouer.Image = Pelvatra.Properties.Resources.play_es;
						break;
				}

				this.EnableBoutonJouer(true);
			}));
		}

		private Image ResizeImageCover(Image source, int targetWidth, int targetHeight)
		{
			// Null or empty targets return the source itself, not a copy; otherwise the caller
			// owns the new bitmap.
			if (source == null || targetWidth <= 0 || targetHeight <= 0)
				return source;

			// Rendu du fond et des news : remplit toute la case (zoom),
			// aucune bordure blanche. Le dépassement éventuel est centré et recadré.
			Bitmap result = new Bitmap(targetWidth, targetHeight);
			result.SetResolution(source.HorizontalResolution, source.VerticalResolution);

			using (Graphics graphics = Graphics.FromImage(result))
			{
				graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

				// The larger ratio makes the image cover the box. Example: 800×600 into 400×200
				// gives scale 0.5, a 400×300 draw at Y −50, so 50 px are cut at top and bottom.
				float scale = Math.Max(
					(float)targetWidth / source.Width,
					(float)targetHeight / source.Height
				);

				int drawWidth = (int)Math.Ceiling(source.Width * scale);
				int drawHeight = (int)Math.Ceiling(source.Height * scale);
				int drawX = (targetWidth - drawWidth) / 2;
				int drawY = (targetHeight - drawHeight) / 2;

				using (System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes())
				{
					// Mirrored wrapping stops bicubic sampling from pulling a blank border into
					// the edges.
					attributes.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
					graphics.DrawImage(
						source,
						new Rectangle(drawX, drawY, drawWidth, drawHeight),
						0,
						0,
						source.Width,
						source.Height,
						GraphicsUnit.Pixel,
						attributes
					);
				}
			}

			return result;
		}

		private void SetMainNewsImage(Image image)
		{
			// A null image leaves the current background.
			if (image == null)
				return;

			Image oldImage = this.pictureBoxFond.Image;

			this.pictureBoxFond.SizeMode = PictureBoxSizeMode.StretchImage;
			this.pictureBoxFond.Image = this.ResizeImageCover(
				image,
				this.pictureBoxFond.Width,
				this.pictureBoxFond.Height
			);

			// The old background is disposed after the swap unless it is the very image passed in.
			if (oldImage != null && !object.ReferenceEquals(oldImage, image))
			{
				try
				{
					oldImage.Dispose();
				}
				catch
				{
				}
			}
		}

		private void EnableNews(PictureBox box, PictureBox boxSelected, string link, string image, string textFR, string textEN, string textES, bool applyImage = false)
		{
			// Invoke blocks the caller until the tile is set up, so Run sees the list filled in
			// order.
			this.Invoke(new MethodInvoker(delegate ()
			{
				try
				{
					box.Visible = true;
					box.SizeMode = PictureBoxSizeMode.StretchImage;
					boxSelected.SizeMode = PictureBoxSizeMode.StretchImage;

					// The tile's Tag holds the article link opened by its click handler.
					box.Tag = link;
					// Downloads synchronously on the UI thread; a failed load throws, the tile is
					// hidden and no item is added, so the hover and rotation code skip it.
					box.Load(LinkHostPicture + "/" + image);

					var newsItem = new Tuple<PictureBox, PictureBox, string, string, string>(box, boxSelected, textFR, textEN, textES);
					m_News.Add(newsItem);

					if (applyImage || this.SelectedBox == null)
					{
						// The item flagged applyImage becomes the selected news and sets the
						// background, and so does the first one that loads when that one fails.
						this.SelectedBox = newsItem;

						this.SetMainNewsImage(box.Image);

						boxSelected.Visible = true;
						this.SetLabelTextNews();
					}
				}
				catch (Exception ex)
				{
					box.Visible = false;
				}
			}));
		}

		private void Downloader_CheckFileChanged(object sender, EventArgs e)
		{
			this.Invoke(new MethodInvoker(delegate ()
			{
				// Sender carries the phase text and an optional detail.
				var checkStatus = (List<string>)sender;

				if (checkStatus == null || checkStatus.Count == 0)
					return;

				string phase = checkStatus[0];
				string detail = checkStatus.Count > 1 ? checkStatus[1] : string.Empty;

				string normalizedKey = this.NormalizeProgressKey(phase);

				// L'étape de finalisation n'est pas affichée dans la jauge.
				if (normalizedKey == "FINALIZE")
					return;

				// An unknown phase keeps the current rank, so it is still shown.
				int stage = this.GetProgressStageByKey(normalizedKey);

				if (stage < this.currentProgressStage)
					return;

				this.currentProgressStage = stage;
				this.currentProgressPhase = normalizedKey;

				int percent = this.ExtractPercentFromProgressDetail(detail);

				// Stored so a language change can rebuild this label.
				this.lastProgressKey = normalizedKey;
				this.lastProgressDetail = detail;
				this.lastProgressPercent = percent;

				this.ShowDownloadProgressBar();
				this.UpdateDownloadProgressBar(percent, this.BuildProgressLabel(normalizedKey, detail));
			}));
		}

		private string NormalizeProgressKey(string phase)
		{
			if (string.IsNullOrWhiteSpace(phase))
				return string.Empty;

			// Phase text is matched case-insensitively in any of the three languages; the first
			// test that hits wins, and text matching none is returned unchanged and shown as is.
			if (phase.IndexOf("Vérification", StringComparison.OrdinalIgnoreCase) >= 0
				|| phase.IndexOf("Checking", StringComparison.OrdinalIgnoreCase) >= 0
				|| phase.IndexOf("Comprobando", StringComparison.OrdinalIgnoreCase) >= 0)
				return "CHECK";
			if (phase.IndexOf("Calcul", StringComparison.OrdinalIgnoreCase) >= 0
				|| phase.IndexOf("Calculating", StringComparison.OrdinalIgnoreCase) >= 0
				|| phase.IndexOf("Calculando", StringComparison.OrdinalIgnoreCase) >= 0)
				return "CALCULATE";
			if (phase.IndexOf("Téléchargement", StringComparison.OrdinalIgnoreCase) >= 0
				|| phase.IndexOf("Download", StringComparison.OrdinalIgnoreCase) >= 0
				|| phase.IndexOf("Descargando", StringComparison.OrdinalIgnoreCase) >= 0)
				return "DOWNLOAD";
			if (phase.IndexOf("Assemblage", StringComparison.OrdinalIgnoreCase) >= 0
				|| phase.IndexOf("Building", StringComparison.OrdinalIgnoreCase) >= 0
				|| phase.IndexOf("Ensamblando", StringComparison.OrdinalIgnoreCase) >= 0)
				return "BUILD";
			if (phase.IndexOf("Extraction", StringComparison.OrdinalIgnoreCase) >= 0
				|| phase.IndexOf("Extracting", StringComparison.OrdinalIgnoreCase) >= 0
				|| phase.IndexOf("Extrayendo", StringComparison.OrdinalIgnoreCase) >= 0)
				return "EXTRACT";
			if (phase.IndexOf("Finalisation", StringComparison.OrdinalIgnoreCase) >= 0
				|| phase.IndexOf("Finalizing", StringComparison.OrdinalIgnoreCase) >= 0
				|| phase.IndexOf("Finalizando", StringComparison.OrdinalIgnoreCase) >= 0)
				return "FINALIZE";

			return phase;
		}

		private string TranslateProgressKey(string key)
		{
			switch (key)
			{
				case "CHECK":
					if (this.Lang == "EN") return "Checking files";
					if (this.Lang == "ES") return "Comprobando archivos";
					return "Vérification des fichiers en cours";
				case "CALCULATE":
					if (this.Lang == "EN") return "Calculating update changes";
					if (this.Lang == "ES") return "Calculando los cambios de actualización";
					return "Calcul des modifications de la mise à jour";
				case "DOWNLOAD":
					if (this.Lang == "EN") return "Downloading files";
					if (this.Lang == "ES") return "Descargando archivos";
					return "Téléchargement des fichiers";
				case "BUILD":
					if (this.Lang == "EN") return "Building file";
					if (this.Lang == "ES") return "Ensamblando archivo";
					return "Assemblage du fichier";
				case "EXTRACT":
					if (this.Lang == "EN") return "Extracting files";
					if (this.Lang == "ES") return "Extrayendo archivos";
					return "Extraction des fichiers";
				default:
					return key;
			}
		}

		private string BuildProgressLabel(string key, string detail)
		{
			// Example: DOWNLOAD with detail 3 / 10 in English gives Downloading files • 3 / 10; a
			// blank detail gives Downloading files...
			string title = this.TranslateProgressKey(key);
			detail = this.FormatProgressDetailForLanguage(detail);

			if (string.IsNullOrWhiteSpace(detail))
				return title + "...";

			return title + " • " + detail.Trim();
		}

		private string FormatProgressDetailForLanguage(string detail)
		{
			if (string.IsNullOrWhiteSpace(detail))
				return string.Empty;

			string result = detail.Trim();

			// L'affichage historique "Mo" devient "MB" en anglais/espagnol.
			if (this.Lang == "EN" || this.Lang == "ES")
			{
				// The spaced form is replaced first, then any remaining bare unit such as 12Mo.
				result = result.Replace(" Mo", " MB");
				result = result.Replace("Mo", "MB");
			}
			// En français, on repasse en "Mo".
			else
			{
				result = result.Replace(" MB", " Mo");
				result = result.Replace("MB", "Mo");
			}

			return result;
		}

		private void RefreshCurrentProgressTextForLanguage()
		{
			// Only a visible bar with a stored phase key is rebuilt; during download the key is
			// empty and nothing changes.
			if (this.downloadProgressBar == null || !this.downloadProgressBar.Visible)
				return;

			if (string.IsNullOrWhiteSpace(this.lastProgressKey))
				return;

			this.UpdateDownloadProgressBar(
				this.lastProgressPercent,
				this.BuildProgressLabel(this.lastProgressKey, this.lastProgressDetail)
			);
		}

		private int GetProgressStage(string phase)
		{
			// Shares the key table used by the check events.
			return this.GetProgressStageByKey(this.NormalizeProgressKey(phase));
		}

		private int GetProgressStageByKey(string key)
		{
			switch (key)
			{
				case "CHECK":
				case "CALCULATE":
					return 1;

				case "DOWNLOAD":
					return 2;

				case "BUILD":
				case "EXTRACT":
					return 3;
			}

			// Unknown keys keep the current rank rather than lowering it.
			return this.currentProgressStage;
		}

		private int ExtractPercentFromProgressDetail(string detail)
		{
			if (string.IsNullOrWhiteSpace(detail))
				return 0;

			// Example: Fichiers 45 % — the scan steps back over the space to 5, then over the
			// digits, and parses 45. When no digits sit just before the sign, parsing fails and
			// the fraction scan below is tried.
			int percentIndex = detail.IndexOf('%');
			if (percentIndex > 0)
			{
				int start = percentIndex - 1;
				while (start >= 0 && char.IsWhiteSpace(detail[start])) start--;
				int end = start;
				while (start >= 0 && char.IsDigit(detail[start])) start--;
				if (end >= 0 && int.TryParse(detail.Substring(start + 1, end - start), out int percent))
					return Math.Max(0, Math.Min(100, percent));
			}

			// Otherwise the first pair of adjacent integers with a positive second is read as done
			// over total: 12/48 gives 100/48 × 12 = 25. No such pair gives 0.
			var parts = detail.Split(new[] { '/', ' ', '-', ':' }, StringSplitOptions.RemoveEmptyEntries);

			for (int i = 0; i < parts.Length - 1; i++)
			{
				if (int.TryParse(parts[i], out int current) && int.TryParse(parts[i + 1], out int total) && total > 0)
					return Math.Max(0, Math.Min(100, (int)((100.0 / total) * current)));
			}

			return 0;
		}
		#endregion

		#region Logic
		public int GetVersionLocal()
		{
			int result = 0;

			// 0 when the file is missing or not an integer; LauncherService must already be built
			// by Form1_Load.
			if (File.Exists(LauncherService.Downloader.Configuration.PathVersion))
				Int32.TryParse(File.ReadAllText(LauncherService.Downloader.Configuration.PathVersion), out result);

			return result;
		}

		public void KillProcessByName(string name, bool killFirst = false)
		{
			if (killFirst)
			{
				var processes = Process.GetProcessesByName(name).ToList();
				if (processes.Count > 1)
				{
					processes.FirstOrDefault().Kill();
				}
			}
			else
			{
				// Each match is killed and awaited in turn.
				foreach (var process in Process.GetProcessesByName(name).ToList())
				{
					process.Kill();
					// The caller may delete or replace the files that the process held.
					process.WaitForExit();
				}
			}
		}

		public void EnableBoutonJouer(bool flag)
		{
			this.Invoke(new MethodInvoker(delegate ()
			{
				// DisableAllBoutons hides and detaches all three buttons first, so the Enable
				// methods leave exactly one visible; its nested Invoke runs at once because this
				// is already the UI thread.
				this.DisableAllBoutons();

				if (flag)
				{
					pictureBoxJouer.Parent = pictureBoxFond;

					switch (Lang)
					{
						case "FR":
							this.pictureBoxJouer.Image = Pelvatra.Properties.Resources.play;
							break;
						case "EN":
							this.pictureBoxJouer.Image = Pelvatra.Properties.Resources.play_en;
							break;
						case "ES":
							this.pictureBoxJouer.Image = Pelvatra.Properties.Resources.play_es;
							break;
					}
				}
				// Set for both values of flag.
				this.IsGameUpdated = true;
				this.pictureBoxJouer.Visible = flag;
				this.pictureBoxJouer.Enabled = flag;
			}));
		}
		public void EnableBoutonMaj(bool flag)
		{
			this.Invoke(new MethodInvoker(delegate ()
			{
				this.DisableAllBoutons();

				if (flag)
				{
					pictureBoxMaj.Parent = pictureBoxFond;

					switch (Lang)
					{
						case "FR":
							this.pictureBoxMaj.Image = Pelvatra.Properties.Resources.update;
							break;
						case "EN":
							this.pictureBoxMaj.Image = Pelvatra.Properties.Resources.update_en;
							break;
						case "ES":
							this.pictureBoxMaj.Image = Pelvatra.Properties.Resources.update_es;
							break;
					}
				}
				this.pictureBoxMaj.Visible = flag;
				this.pictureBoxMaj.Enabled = flag;
			}));
		}
		public void EnableBoutonInstaller(bool flag)
		{
			this.Invoke(new MethodInvoker(delegate ()
			{
				this.DisableAllBoutons();

				if (flag)
				{
					pictureBoxInstaller.Parent = pictureBoxFond;

					switch (Lang)
					{
						case "FR":
							this.pictureBoxInstaller.Image = Pelvatra.Properties.Resources.install;
							break;
						case "EN":
							this.pictureBoxInstaller.Image = Pelvatra.Properties.Resources.install_en;
							break;
						case "ES":
							this.pictureBoxInstaller.Image = Pelvatra.Properties.Resources.install_es;
							break;
					}
				}
				this.pictureBoxInstaller.Visible = flag;
				this.pictureBoxInstaller.Enabled = flag;
			}));
		}

		public void DisableAllBoutons()
		{
			this.Invoke(new MethodInvoker(delegate ()
			{
				this.pictureBoxJouer.Visible = false;
				this.pictureBoxJouer.Enabled = false;
				// Detaching from the background is undone by the Enable methods, which reparent
				// the chosen button before showing it.
				this.pictureBoxJouer.Parent = null;

				this.pictureBoxMaj.Visible = false;
				this.pictureBoxMaj.Enabled = false;
				this.pictureBoxMaj.Parent = null;

				this.pictureBoxInstaller.Visible = false;
				this.pictureBoxInstaller.Enabled = false;
				this.pictureBoxInstaller.Parent = null;
			}));
		}

		public void ChangeLinkDiscord(string link)
		{
			this.Invoke(new MethodInvoker(delegate ()
			{
				// Presence is resent only when the link really changes.
				if (this.DiscordLink != link)
				{
					this.DiscordLink = link;
					this.ApplyDiscordPresence();
				}
			}));
		}

		public void SetStateTask(State state)
		{
			// Invoke makes the worker wait until the UI thread has stored the state, so it is
			// ordered with the click handlers that read it there.
			this.Invoke(new MethodInvoker(delegate ()
			{
				this.Task_State = state;
			}));
		}

		public void SetLabelInformation(string str, bool flag = true)
		{
			this.Invoke(new MethodInvoker(delegate ()
			{
				// AutoSize is set before the text so Height fits the new text when used below.
				this.LabelInformation.AutoSize = true;
				this.LabelInformation.Visible = flag;
				this.LabelInformation.Enabled = flag;
				this.LabelInformation.Text = str;
				this.LabelInformation.ForeColor = Color.FromArgb(20, 20, 20);
				this.LabelInformation.BackColor = Color.Transparent;
				this.LabelInformation.Font = new Font("Segoe UI", 10.5F, FontStyle.Bold);
				this.LabelInformation.Parent = this.pictureBoxFond;

				// Le texte d'état doit toujours être au-dessus du bouton actif, jamais derrière.
				Control anchor = null;

				if (this.pictureBoxJouer.Visible)
					anchor = this.pictureBoxJouer;
				else if (this.pictureBoxMaj.Visible)
					anchor = this.pictureBoxMaj;
				else if (this.pictureBoxInstaller.Visible)
					anchor = this.pictureBoxInstaller;

				if (anchor != null)
				{
					// Placed 8 px above the first visible of Play, Update or Install, left edge
					// +5, top clamped at 0. Example: Play at top 400 with a 19 px label gives Y
					// 373.
					this.LabelInformation.Location = new Point(
						anchor.Left + 5,
						Math.Max(0, anchor.Top - this.LabelInformation.Height - 8)
					);
				}
				else
				{
					// With no button shown, the install button's spot is the anchor.
					this.LabelInformation.Location = new Point(
						this.pictureBoxInstaller.Left + 5,
						Math.Max(0, this.pictureBoxInstaller.Top - this.LabelInformation.Height - 8)
					);
				}

				this.LabelInformation.BringToFront();
			}));
		}
		#endregion

		#region Setting
		/// <summary>
		/// Toggles on pictureBoxFond.Visible, switching between the main view and the settings
		/// screen.
		/// </summary>
		private void pictureBoxSetting_Click(object sender, EventArgs e)
		{
			if (pictureBoxFond.Visible)
			{
				// Entering settings: localized settings background, news and main background
				// hidden, flags and the repair and cache buttons shown.
				switch (Lang)
				{
					case "FR":
						this.BackgroundImage = Pelvatra.Properties.Resources.settings___fr;
						break;
					case "EN":
						this.BackgroundImage = Pelvatra.Properties.Resources.settings___en;
						break;
					case "ES":
						this.BackgroundImage = Pelvatra.Properties.Resources.settings___es;
						break;
				}

				foreach (var box in m_News)
				{
					box.Item1.Visible = false;
					box.Item2.Visible = false;
				}

				pictureBoxFond.Visible = false;
				pictureBoxNEWS.Visible = false;

				pictureBoxFR.Enabled = true;
				pictureBoxEN.Enabled = true;
				pictureBoxES.Enabled = true;

				pictureBoxFR.Visible = true;
				pictureBoxEN.Visible = true;
				pictureBoxES.Visible = true;

				pictureBoxReparer.Enabled = true;
				pictureBoxReparer.Visible = true;

				pictureBxClearCache.Enabled = true;
				pictureBxClearCache.Visible = true;

				//Hide news
				this.labelTextNews.Visible = false;
			}
			else
			{
				pictureBoxReparer.Enabled = false;
				pictureBoxReparer.Visible = false;

				pictureBxClearCache.Enabled = false;
				pictureBxClearCache.Visible = false;

				pictureBoxFR.Enabled = false;
				pictureBoxEN.Enabled = false;
				pictureBoxES.Enabled = false;

				pictureBoxFR.Visible = false;
				pictureBoxEN.Visible = false;
				pictureBoxES.Visible = false;

				this.BackgroundImage = Pelvatra.Properties.Resources.framing;
				pictureBoxFond.Visible = true;
				pictureBoxNEWS.Visible = true;

				// Returning shows every loaded tile, with only the selected item's marker.
				foreach (var box in m_News)
				{
					box.Item1.Visible = true;
					box.Item2.Visible = false;
				}

				if (SelectedBox != null)
				{
					SelectedBox.Item2.Visible = true;
				}

				//Show news
				this.labelTextNews.Visible = true;
				this.SetLabelTextNews();
			}
		}

		public bool DisplayNotification(string title, string content, bool IsDialog = true)
		{
			var notification = new Notification(title, content, PrivateFonts, IsDialog, Lang);

			// Centred over the active form, or this window when none is active.
			Form owner = Form.ActiveForm ?? this;

			notification.StartPosition = FormStartPosition.Manual;
			notification.Location = new Point(owner.Location.X + owner.Width / 2 - notification.Width / 2, owner.Location.Y + owner.Height / 2 - notification.Height / 2);
			notification.ShowInTaskbar = false;

			// ShowDialog blocks until closed; the notification is disposed right after, and only
			// Yes yields true.
			DialogResult result = notification.ShowDialog();
			notification.Dispose();

			return result == DialogResult.Yes;
		}

		private void pictureBoxFR_Click(object sender, EventArgs e)
		{
			// SetLang runs first, then the three action buttons switch to the French artwork at
			// once.
			this.SetLang("FR");

			this.BackgroundImage = Pelvatra.Properties.Resources.settings___fr;

			pictureBoxInstaller.Image = Pelvatra.Properties.Resources.install;
			pictureBoxMaj.Image = Pelvatra.Properties.Resources.update;
			pictureBoxJouer.Image = Pelvatra.Properties.Resources.play;

			this.LabelInformation.Text = "";

			// The status text is reposted only once the game was marked up to date; Lang was just
			// set, so the switch takes the new language.
			if (IsGameUpdated)
			{
				switch (Lang)
				{
					case "FR":
						SetLabelInformation("Votre client est à jour.");
						break;
					case "EN":
						SetLabelInformation("Your client is up to date.");
						break;
					case "ES":
						SetLabelInformation("Su cliente está al día.");
						break;
				}
			}
		}

		private void pictureBoxEN_Click(object sender, EventArgs e)
		{
			this.SetLang("EN");

			// The settings background is swapped too, because the flags are only shown on that
			// screen.
			this.BackgroundImage = Pelvatra.Properties.Resources.settings___en;

			pictureBoxInstaller.Image = Pelvatra.Properties.Resources.install_en;
			pictureBoxMaj.Image = Pelvatra.Properties.Resources.update_en;
			pictureBoxJouer.Image = Pelvatra.Properties.Resources.play_en;

			this.LabelInformation.Text = "";

			if (IsGameUpdated)
			{
				switch (Lang)
				{
					case "FR":
						SetLabelInformation("Votre client est à jour.");
						break;
					case "EN":
						SetLabelInformation("Your client is up to date.");
						break;
					case "ES":
						SetLabelInformation("Su cliente está al día.");
						break;
				}
			}
		}

		private void pictureBoxES_Click(object sender, EventArgs e)
		{
			this.SetLang("ES");

			this.BackgroundImage = Pelvatra.Properties.Resources.settings___es;

			pictureBoxInstaller.Image = Pelvatra.Properties.Resources.install_es;
			pictureBoxMaj.Image = Pelvatra.Properties.Resources.update_es;
			pictureBoxJouer.Image = Pelvatra.Properties.Resources.play_es;

			this.LabelInformation.Text = "";

			if (IsGameUpdated)
			{
				switch (Lang)
				{
					case "FR":
						SetLabelInformation("Votre client est à jour.");
						break;
					case "EN":
						SetLabelInformation("Your client is up to date.");
						break;
					case "ES":
						SetLabelInformation("Su cliente está al día.");
						break;
				}
			}
		}

		private void pictureBoxReparer_Click(object sender, EventArgs e)
		{
			// Repair and cache clearing need an installed client, shown by a non-zero local
			// version.
			if (GetVersionLocal() == 0)
				return;

			this.Reparer(this);
		}

		private void pictureBxClearCache_Click(object sender, EventArgs e)
		{
			if (GetVersionLocal() == 0)
				return;

			this.ViderCache(this);
		}

		#endregion

		#region News
		private void pictureBoxNews1_Click(object sender, EventArgs e)
		{
			// Tag is null until EnableNews has loaded this tile.
			if (pictureBoxNews1 == null || pictureBoxNews1.Tag == null)
				return;

			OpenWebLink(pictureBoxNews1.Tag.ToString());
		}

		private void pictureBoxNews2_Click(object sender, EventArgs e)
		{
			if (pictureBoxNews2 == null || pictureBoxNews2.Tag == null)
				return;

			OpenWebLink(pictureBoxNews2.Tag.ToString());
		}

		private void pictureBoxNews3_Click(object sender, EventArgs e)
		{
			if (pictureBoxNews3 == null || pictureBoxNews3.Tag == null)
				return;

			OpenWebLink(pictureBoxNews3.Tag.ToString());
		}

		private void labelTextNews_Click(object sender, EventArgs e)
		{
			if (SelectedBox == null)
				return;

			// Opens the link of the news that currently owns the background.
			OpenWebLink(SelectedBox.Item1.Tag.ToString());
		}

		private static void OpenWebLink(string link)
		{
			Uri uri;
			// Only absolute http or https links are opened; Process.Start then hands the URL to
			// the default browser.
			if (!Uri.TryCreate(link, UriKind.Absolute, out uri))
				return;

			if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
				return;

			Process.Start(uri.AbsoluteUri);
		}
		#endregion

		#region Designer
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Positions, sizes and texts come from the form's resource file through ApplyResources.
		/// Controls added first sit on top, so the news label is frontmost.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.pictureBoxJouer = new System.Windows.Forms.PictureBox();
			this.pictureBoxSite = new System.Windows.Forms.PictureBox();
			this.pictureBoxExit = new System.Windows.Forms.PictureBox();
			this.pictureBoxMinimiser = new System.Windows.Forms.PictureBox();
			this.pictureBoxDiscord = new System.Windows.Forms.PictureBox();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.pictureBoxSetting = new System.Windows.Forms.PictureBox();
			this.pictureBoxFR = new System.Windows.Forms.PictureBox();
			this.pictureBoxEN = new System.Windows.Forms.PictureBox();
			this.pictureBoxES = new System.Windows.Forms.PictureBox();
			this.pictureBoxInstaller = new System.Windows.Forms.PictureBox();
			this.pictureBoxMaj = new System.Windows.Forms.PictureBox();
			this.pictureBoxDofus = new System.Windows.Forms.PictureBox();
			this.pictureBoxFond = new System.Windows.Forms.PictureBox();
			this.pictureBoxReparer = new System.Windows.Forms.PictureBox();
			this.pictureBxClearCache = new System.Windows.Forms.PictureBox();
			this.LabelInformation = new System.Windows.Forms.Label();
			this.pictureBoxNEWS = new System.Windows.Forms.PictureBox();
			this.pictureBoxNews1 = new System.Windows.Forms.PictureBox();
			this.pictureBoxNews2 = new System.Windows.Forms.PictureBox();
			this.pictureBoxNews3 = new System.Windows.Forms.PictureBox();
			this.pictureBoxNewsSelected1 = new System.Windows.Forms.PictureBox();
			this.pictureBoxNewsSelected2 = new System.Windows.Forms.PictureBox();
			this.pictureBoxNewsSelected3 = new System.Windows.Forms.PictureBox();
			this.labelTextNews = new System.Windows.Forms.Label();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxJouer)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSite)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxExit)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxMinimiser)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxDiscord)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSetting)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxFR)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxEN)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxES)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxInstaller)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxMaj)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxDofus)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxFond)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxReparer)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBxClearCache)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxNEWS)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxNews1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxNews2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxNews3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxNewsSelected1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxNewsSelected2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxNewsSelected3)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBoxJouer
			// 
			this.pictureBoxJouer.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxJouer.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.pictureBoxJouer, "pictureBoxJouer");
			this.pictureBoxJouer.Image = Pelvatra.Properties.Resources.bouton;
			this.pictureBoxJouer.Name = "pictureBoxJouer";
			this.pictureBoxJouer.TabStop = false;
			this.toolTip.SetToolTip(this.pictureBoxJouer, resources.GetString("pictureBoxJouer.ToolTip"));
			this.pictureBoxJouer.Click += new System.EventHandler(this.pictureBoxJouer_Click);
			// 
			// pictureBoxSite
			// 
			this.pictureBoxSite.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxSite.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.pictureBoxSite, "pictureBoxSite");
			this.pictureBoxSite.Name = "pictureBoxSite";
			this.pictureBoxSite.TabStop = false;
			this.toolTip.SetToolTip(this.pictureBoxSite, resources.GetString("pictureBoxSite.ToolTip"));
			this.pictureBoxSite.Click += new System.EventHandler(this.pictureBoxSite_Click);
			// 
			// pictureBoxExit
			// 
			this.pictureBoxExit.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxExit.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.pictureBoxExit, "pictureBoxExit");
			this.pictureBoxExit.Name = "pictureBoxExit";
			this.pictureBoxExit.TabStop = false;
			this.pictureBoxExit.Click += new System.EventHandler(this.pictureBoxExit_Click);
			// 
			// pictureBoxMinimiser
			// 
			this.pictureBoxMinimiser.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxMinimiser.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.pictureBoxMinimiser, "pictureBoxMinimiser");
			this.pictureBoxMinimiser.Name = "pictureBoxMinimiser";
			this.pictureBoxMinimiser.TabStop = false;
			this.pictureBoxMinimiser.Click += new System.EventHandler(this.pictureBoxMinimiser_Click);
			// 
			// pictureBoxDiscord
			// 
			this.pictureBoxDiscord.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxDiscord.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.pictureBoxDiscord, "pictureBoxDiscord");
			this.pictureBoxDiscord.Name = "pictureBoxDiscord";
			this.pictureBoxDiscord.TabStop = false;
			this.toolTip.SetToolTip(this.pictureBoxDiscord, resources.GetString("pictureBoxDiscord.ToolTip"));
			this.pictureBoxDiscord.Click += new System.EventHandler(this.pictureBoxDiscord_Click);
			// 
			// pictureBoxSetting
			// 
			this.pictureBoxSetting.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxSetting.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.pictureBoxSetting, "pictureBoxSetting");
			this.pictureBoxSetting.Name = "pictureBoxSetting";
			this.pictureBoxSetting.TabStop = false;
			this.toolTip.SetToolTip(this.pictureBoxSetting, resources.GetString("pictureBoxSetting.ToolTip"));
			this.pictureBoxSetting.Click += new System.EventHandler(this.pictureBoxSetting_Click);
			// 
			// pictureBoxFR
			// 
			this.pictureBoxFR.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxFR.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.pictureBoxFR, "pictureBoxFR");
			this.pictureBoxFR.Name = "pictureBoxFR";
			this.pictureBoxFR.TabStop = false;
			this.toolTip.SetToolTip(this.pictureBoxFR, resources.GetString("pictureBoxFR.ToolTip"));
			this.pictureBoxFR.Click += new System.EventHandler(this.pictureBoxFR_Click);
			// 
			// pictureBoxEN
			// 
			this.pictureBoxEN.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxEN.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.pictureBoxEN, "pictureBoxEN");
			this.pictureBoxEN.Name = "pictureBoxEN";
			this.pictureBoxEN.TabStop = false;
			this.toolTip.SetToolTip(this.pictureBoxEN, resources.GetString("pictureBoxEN.ToolTip"));
			this.pictureBoxEN.Click += new System.EventHandler(this.pictureBoxEN_Click);
			// 
			// pictureBoxES
			// 
			this.pictureBoxES.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxES.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.pictureBoxES, "pictureBoxES");
			this.pictureBoxES.Name = "pictureBoxES";
			this.pictureBoxES.TabStop = false;
			this.toolTip.SetToolTip(this.pictureBoxES, resources.GetString("pictureBoxES.ToolTip"));
			this.pictureBoxES.Click += new System.EventHandler(this.pictureBoxES_Click);
			// 
			// pictureBoxInstaller
			// 
			this.pictureBoxInstaller.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxInstaller.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.pictureBoxInstaller, "pictureBoxInstaller");
			this.pictureBoxInstaller.Image = Pelvatra.Properties.Resources.bouton;
			this.pictureBoxInstaller.Name = "pictureBoxInstaller";
			this.pictureBoxInstaller.TabStop = false;
			this.pictureBoxInstaller.Click += new System.EventHandler(this.pictureBoxInstaller_Click);
			// 
			// pictureBoxMaj
			// 
			this.pictureBoxMaj.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxMaj.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.pictureBoxMaj, "pictureBoxMaj");
			this.pictureBoxMaj.Name = "pictureBoxMaj";
			this.pictureBoxMaj.TabStop = false;
			this.pictureBoxMaj.Click += new System.EventHandler(this.pictureBoxMaj_Click);
			// 
			// pictureBoxDofus
			// 
			this.pictureBoxDofus.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxDofus.Image = Pelvatra.Properties.Resources.dofus;
			resources.ApplyResources(this.pictureBoxDofus, "pictureBoxDofus");
			this.pictureBoxDofus.Name = "pictureBoxDofus";
			this.pictureBoxDofus.TabStop = false;
			// 
			// pictureBoxFond
			// 
			this.pictureBoxFond.Image = Pelvatra.Properties.Resources.background_default;
			resources.ApplyResources(this.pictureBoxFond, "pictureBoxFond");
			this.pictureBoxFond.Name = "pictureBoxFond";
			this.pictureBoxFond.TabStop = false;
			// 
			// pictureBoxReparer
			// 
			this.pictureBoxReparer.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxReparer.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.pictureBoxReparer, "pictureBoxReparer");
			this.pictureBoxReparer.Name = "pictureBoxReparer";
			this.pictureBoxReparer.TabStop = false;
			this.pictureBoxReparer.Click += new System.EventHandler(this.pictureBoxReparer_Click);
			// 
			// pictureBxClearCache
			// 
			this.pictureBxClearCache.BackColor = System.Drawing.Color.Transparent;
			this.pictureBxClearCache.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.pictureBxClearCache, "pictureBxClearCache");
			this.pictureBxClearCache.Name = "pictureBxClearCache";
			this.pictureBxClearCache.TabStop = false;
			this.pictureBxClearCache.Click += new System.EventHandler(this.pictureBxClearCache_Click);
			// 
			// LabelInformation
			// 
			this.LabelInformation.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.LabelInformation, "LabelInformation");
			this.LabelInformation.ForeColor = System.Drawing.Color.White;
			this.LabelInformation.Name = "LabelInformation";
			// 
			// pictureBoxNEWS
			// 
			this.pictureBoxNEWS.Image = Pelvatra.Properties.Resources.bottomblack;
			resources.ApplyResources(this.pictureBoxNEWS, "pictureBoxNEWS");
			this.pictureBoxNEWS.Name = "pictureBoxNEWS";
			this.pictureBoxNEWS.TabStop = false;
			// 
			// pictureBoxNews1
			// 
			this.pictureBoxNews1.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxNews1.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.pictureBoxNews1, "pictureBoxNews1");
			this.pictureBoxNews1.Name = "pictureBoxNews1";
			this.pictureBoxNews1.TabStop = false;
			this.pictureBoxNews1.Click += new System.EventHandler(this.pictureBoxNews1_Click);
			// 
			// pictureBoxNews2
			// 
			this.pictureBoxNews2.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxNews2.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.pictureBoxNews2, "pictureBoxNews2");
			this.pictureBoxNews2.Name = "pictureBoxNews2";
			this.pictureBoxNews2.TabStop = false;
			this.pictureBoxNews2.Click += new System.EventHandler(this.pictureBoxNews2_Click);
			// 
			// pictureBoxNews3
			// 
			this.pictureBoxNews3.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxNews3.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.pictureBoxNews3, "pictureBoxNews3");
			this.pictureBoxNews3.Name = "pictureBoxNews3";
			this.pictureBoxNews3.TabStop = false;
			this.pictureBoxNews3.Click += new System.EventHandler(this.pictureBoxNews3_Click);
			// 
			// pictureBoxNewsSelected1
			// 
			resources.ApplyResources(this.pictureBoxNewsSelected1, "pictureBoxNewsSelected1");
			this.pictureBoxNewsSelected1.Name = "pictureBoxNewsSelected1";
			this.pictureBoxNewsSelected1.TabStop = false;
			// 
			// pictureBoxNewsSelected2
			// 
			resources.ApplyResources(this.pictureBoxNewsSelected2, "pictureBoxNewsSelected2");
			this.pictureBoxNewsSelected2.Name = "pictureBoxNewsSelected2";
			this.pictureBoxNewsSelected2.TabStop = false;
			// 
			// pictureBoxNewsSelected3
			// 
			resources.ApplyResources(this.pictureBoxNewsSelected3, "pictureBoxNewsSelected3");
			this.pictureBoxNewsSelected3.Name = "pictureBoxNewsSelected3";
			this.pictureBoxNewsSelected3.TabStop = false;
			// 
			// labelTextNews
			// 
			this.labelTextNews.BackColor = System.Drawing.Color.Transparent;
			this.labelTextNews.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.labelTextNews, "labelTextNews");
			this.labelTextNews.ForeColor = System.Drawing.Color.Transparent;
			this.labelTextNews.Name = "labelTextNews";
			this.labelTextNews.Click += new System.EventHandler(this.labelTextNews_Click);
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
			// 
			// Form1
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.BackgroundImage = Pelvatra.Properties.Resources.framing;
			this.Controls.Add(this.labelTextNews);
			this.Controls.Add(this.pictureBoxNewsSelected3);
			this.Controls.Add(this.pictureBoxNewsSelected2);
			this.Controls.Add(this.pictureBoxNewsSelected1);
			this.Controls.Add(this.pictureBoxNews3);
			this.Controls.Add(this.pictureBoxNews2);
			this.Controls.Add(this.pictureBoxNews1);
			this.Controls.Add(this.pictureBoxNEWS);
			this.Controls.Add(this.LabelInformation);
			this.Controls.Add(this.pictureBxClearCache);
			this.Controls.Add(this.pictureBoxReparer);
			this.Controls.Add(this.pictureBoxES);
			this.Controls.Add(this.pictureBoxEN);
			this.Controls.Add(this.pictureBoxFR);
			this.Controls.Add(this.pictureBoxFond);
			this.Controls.Add(this.pictureBoxDofus);
			this.Controls.Add(this.pictureBoxSetting);
			this.Controls.Add(this.pictureBoxMaj);
			this.Controls.Add(this.pictureBoxInstaller);
			this.Controls.Add(this.pictureBoxDiscord);
			this.Controls.Add(this.pictureBoxMinimiser);
			this.Controls.Add(this.pictureBoxExit);
			this.Controls.Add(this.pictureBoxSite);
			this.Controls.Add(this.pictureBoxJouer);
			this.DoubleBuffered = true;
			this.ForeColor = System.Drawing.SystemColors.ControlText;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "Form1";
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxJouer)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSite)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxExit)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxMinimiser)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxDiscord)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSetting)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxFR)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxEN)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxES)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxInstaller)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxMaj)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxDofus)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxFond)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxReparer)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBxClearCache)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxNEWS)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxNews1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxNews2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxNews3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxNewsSelected1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxNewsSelected2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxNewsSelected3)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		#region Progress bar
		/// <summary>
		/// Custom-painted rounded bar with a target percent and a displayed percent that eases
		/// towards it, plus a moving shine; its timer runs from construction on, also while the bar
		/// is hidden.
		/// </summary>
		private class RoundedDownloadProgressBar : Control
		{
			private readonly System.Windows.Forms.Timer _animationTimer;
			private float _displayProgress;
			private float _targetProgress;
			private float _shineOffset;
			private float _pulse;

			public RoundedDownloadProgressBar()
			{
				SetStyle(ControlStyles.UserPaint
					| ControlStyles.ResizeRedraw
					| ControlStyles.SupportsTransparentBackColor
					| ControlStyles.AllPaintingInWmPaint
					| ControlStyles.OptimizedDoubleBuffer, true);
				BackColor = Color.Transparent;
				DoubleBuffered = true;

				// Animation : rattrapage progressif de la jauge et reflet qui défile
				_animationTimer = new System.Windows.Forms.Timer();
				// About 60 ticks a second; each closes 13% of the gap. Example: target 50 from 0
				// shows 6.5, then 12.2, and snaps once within 0.05.
				_animationTimer.Interval = 16;
				_animationTimer.Tick += (sender, e) =>
				{
					float delta = _targetProgress - _displayProgress;

					if (Math.Abs(delta) > 0.05f)
						_displayProgress += delta * 0.13f;
					else
						_displayProgress = _targetProgress;

					_shineOffset += 2.8f;
					_pulse += 0.055f;

					// The shine restarts 120 px left of the bar after passing 120 px beyond its
					// width.
					if (_shineOffset > Width + 120)
						_shineOffset = -120f;

					Invalidate();
				};
				_animationTimer.Start();
			}

			public int Progress
			{
				get
				{
					// Returns the target, not the animated value.
					return (int)Math.Round(_targetProgress);
				}
				set
				{
					// Clamped to 0..100 before the no-lowering check.
					float target = Math.Max(0, Math.Min(100, value));

					// La jauge ne recule jamais
					if (target < _targetProgress)
						target = _targetProgress;

					_targetProgress = target;

					// Restarts the timer if it was stopped.
					if (!_animationTimer.Enabled)
						_animationTimer.Start();

					Invalidate();
				}
			}

			public void ResetProgress()
			{
				// The only way to lower the bar, since the Progress setter keeps the maximum.
				_displayProgress = 0f;
				_targetProgress = 0f;
				_shineOffset = -120f;
				Invalidate();
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing && _animationTimer != null)
					_animationTimer.Dispose();

				base.Dispose(disposing);
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				base.OnPaint(e);

				Graphics graphics = e.Graphics;
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
				graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

				// Inset 2 px with room for the 2 px shadow; a radius equal to the height makes the
				// ends semicircles, since RoundRect caps the diameter at the height.
				Rectangle bounds = new Rectangle(2, 2, Width - 5, Height - 5);
				int radius = bounds.Height;

				using (GraphicsPath barPath = RoundRect(bounds, radius))
				{
					// Ombre
					using (GraphicsPath shadowPath = RoundRect(new Rectangle(bounds.X, bounds.Y + 2, bounds.Width, bounds.Height), radius))
					using (SolidBrush shadowBrush = new SolidBrush(Color.FromArgb(55, 0, 0, 0)))
					{
						graphics.FillPath(shadowBrush, shadowPath);
					}

					// Halo orange
					using (Pen glowPen = new Pen(Color.FromArgb(90, 255, 154, 0), 3f))
					{
						graphics.DrawPath(glowPen, barPath);
					}

					// Fond
					using (LinearGradientBrush backgroundBrush = new LinearGradientBrush(bounds, Color.FromArgb(255, 255, 255), Color.FromArgb(238, 238, 238), LinearGradientMode.Vertical))
					{
						graphics.FillPath(backgroundBrush, barPath);
					}

					using (Pen borderPen = new Pen(Color.FromArgb(220, 220, 220), 1f))
					{
						graphics.DrawPath(borderPen, barPath);
					}

					// Remplissage
					int fillWidth = (int)Math.Round(bounds.Width * (_displayProgress / 100f));

					// Fill width follows the animated value: a 450 px control has 445 px bounds,
					// so 50% gives Math.Round(222.5), which rounds to even, 222 px.
					if (fillWidth > 0)
					{
						GraphicsState savedState = graphics.Save();
						// Clipping to the bar path rounds the fill's ends; the saved state is
						// restored so the text is drawn unclipped.
						graphics.SetClip(barPath);

						Rectangle fillRect = new Rectangle(bounds.X, bounds.Y, fillWidth, bounds.Height);

						using (LinearGradientBrush fillBrush = new LinearGradientBrush(fillRect, Color.FromArgb(255, 189, 45), Color.FromArgb(255, 132, 0), LinearGradientMode.Vertical))
						{
							graphics.FillRectangle(fillBrush, fillRect);
						}

						using (SolidBrush highlightBrush = new SolidBrush(Color.FromArgb(55, 255, 210, 70)))
						{
							graphics.FillRectangle(highlightBrush, bounds.X, bounds.Y, fillWidth, Math.Max(2, bounds.Height / 3));
						}

						// Reflet
						Rectangle shineRect = new Rectangle(bounds.X + (int)_shineOffset, bounds.Y - 10, 42, bounds.Height + 20);

						using (GraphicsPath shinePath = new GraphicsPath())
						{
							shinePath.AddPolygon(new Point[]
							{
								new Point(shineRect.X + 25, shineRect.Y),
								new Point(shineRect.Right, shineRect.Y),
								new Point(shineRect.Right - 25, shineRect.Bottom),
								new Point(shineRect.X, shineRect.Bottom)
							});

							using (SolidBrush shineBrush = new SolidBrush(Color.FromArgb(38, 255, 255, 255)))
							{
								graphics.FillPath(shineBrush, shinePath);
							}
						}

						graphics.Restore(savedState);
					}

					// Texte
					string text = Text ?? string.Empty;

					// Blank text skips the label; the bar itself has already been drawn.
					if (string.IsNullOrWhiteSpace(text))
						return;

					using (Font font = new Font("Segoe UI", 10.5f, FontStyle.Bold))
					using (StringFormat format = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
					{
						using (SolidBrush lightBrush = new SolidBrush(Color.FromArgb(115, 255, 255, 255)))
						{
							// A light copy one pixel down and right under the dark text gives an
							// embossed look.
							graphics.DrawString(text, font, lightBrush, new Rectangle(bounds.X + 1, bounds.Y + 1, bounds.Width, bounds.Height), format);
						}

						using (SolidBrush textBrush = new SolidBrush(Color.FromArgb(20, 20, 20)))
						{
							graphics.DrawString(text, font, textBrush, bounds, format);
						}
					}
				}
			}

			private static GraphicsPath RoundRect(Rectangle bounds, int radius)
			{
				GraphicsPath path = new GraphicsPath();

				// Zero-sized bounds give an empty path.
				if (bounds.Width <= 0 || bounds.Height <= 0)
					return path;

				// Four 90° arcs, clockwise from top-left, joined into one closed figure; the
				// diameter is capped by width and height.
				int diameter = Math.Min(radius, Math.Min(bounds.Width, bounds.Height));
				Rectangle arc = new Rectangle(bounds.X, bounds.Y, diameter, diameter);

				path.AddArc(arc, 180f, 90f);
				arc.X = bounds.Right - diameter;
				path.AddArc(arc, 270f, 90f);
				arc.Y = bounds.Bottom - diameter;
				path.AddArc(arc, 0f, 90f);
				arc.X = bounds.Left;
				path.AddArc(arc, 90f, 90f);
				path.CloseFigure();

				return path;
			}
		}
		#endregion
	}
}
