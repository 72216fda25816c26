/*
 * Runs a tray-resident WPF application that downloads and installs vehicle database updates
 * through VehiclesDbUpdateClient, keeping its settings in the executable's config file. Main backs
 * up and upgrades that config before the App is built. The constructor then wires the tray icon,
 * starts the download timer and a Quartz scheduler, offers to run a missed installation or to
 * schedule pending ones, and builds the installation trigger from the appSettings schedule keys.
 * Downloads and installs run on their own threads; the UpdateThread and DownloadThread fields act
 * as busy markers that the Execute methods check and the matching worker methods clear when done.
 * The option and schedule dialogs write their values back to the config file and refresh the
 * cached sections so that later ConfigurationManager reads see them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using H.NotifyIcon;
using H.NotifyIcon.Core;


using Microsoft.Win32;
using Quartz;
using Quartz.Impl;
using DRAROTEC.BancaDati.Update.Client;
using DRAROTEC.Common.Sys;


namespace VehiclesDbUpdateClientApp
{
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Reports the version taken from the executing assembly's name.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "CS0108:Il membro nasconde il membro ereditato. Layout", Justification = "Bug Visual Studio insiste a generare errore su principio layout.")]
        public String AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Takes the first AssemblyDescriptionAttribute declared on the executing assembly,
        /// ignoring inherited ones; AppTitle uses it as the leading part of the title.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "CS0108:Il membro nasconde il membro ereditato. Layout", Justification = "Bug Visual Studio insiste a generare errore su principio layout.")]
        public String AssemblyDescription
        {
            get
            {
                // Get all Description attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                // If there aren't any Description attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Description attribute, return its value
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "CS0108:Il membro nasconde il membro ereditato. Layout", Justification = "Bug Visual Studio insiste a generare errore su principio layout.")]
        public String AssemblyCopyright
        {
            get
            {
                // Get all Copyright attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                // If there aren't any Copyright attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Copyright attribute, return its value
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "CS0108:Il membro nasconde il membro ereditato. Layout", Justification = "Bug Visual Studio insiste a generare errore su principio layout.")]
        public String AppTitle
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(this.AssemblyDescription).Append(" (V.").Append(this.AssemblyVersion).Append(")").Append(" - ").Append(this.AssemblyCopyright);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Tray icon taken from the application resources in the constructor; every worker method
        /// shows its notifications through it.
        /// </summary>
        private TaskbarIcon taskbarIcon;
        /// <summary>
        /// Timer for the periodic parts update, built by CreateTimer with an interval of whole
        /// hours from updateFrequency.
        /// </summary>
        private DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Timer that requests a background download of database updates; its interval is in ticks,
        /// from downloadUpdateFrequency.
        /// </summary>
        private DispatcherTimer dispatcherDownloadUpdatesTimer;
        /// <summary>
        /// Set to 1 just before a download notification is shown and reset to 0 when a balloon is
        /// clicked or closed, so it marks whether the current balloon came from a download.
        /// </summary>
        private int balloonTipId = 0;

        #region Quartz

        /// <summary>
        /// Quartz scheduler started in the constructor and shut down in Application_Exit; it runs
        /// the installation job.
        /// </summary>
        public IScheduler scheduler;
        /// <summary>
        /// Installation trigger built by CreateUpdateTrigger; it stays null when no automatic
        /// schedule is configured, which UpdateNextRun checks and ListSchedules needs not to be the
        /// case.
        /// </summary>
        public ITrigger trigger;
        /// <summary>
        /// Job paired with the trigger; both are dropped together when the trigger is unscheduled.
        /// </summary>
        IJobDetail job;

        #endregion

        #region entry poind
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Necessario per l'eseguibile")]
        [STAThread]
        public static void Main()
        {
            // Backup and config upgrade run before the App is constructed, because the constructor
            // and its helpers read appSettings keys that UpdateExeConfig adds to older files.
            ConfigUtils.ConfigBackup();
            App.UpdateExeConfig();
            // OnExplicitShutdown keeps the process alive with no window open, as the app lives in
            // the tray.
            VehiclesDbUpdateClientApp.App app = new VehiclesDbUpdateClientApp.App() { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            app.Run();
        }

        /// <summary>
        /// A non-null value means a worker is running. ExecuteDownloadAndInstallThread assigns one
        /// thread to both fields, so while it runs neither a separate install nor a separate
        /// download can start.
        /// </summary>
        private Thread UpdateThread;
        private Thread DownloadThread;

        /// <summary>
        /// Private, so Main builds the App. InitializeComponent runs first so that the tray icon
        /// resource exists for the lookup that follows.
        /// </summary>
        private App()
        {
            InitializeComponent();

            taskbarIcon = (TaskbarIcon)System.Windows.Application.Current.Resources["DrarotecNotifyIcon"];
            // Makes the icon appear now even though no window is shown, with efficiency mode
            // turned off.
            taskbarIcon.ForceCreate(enablesEfficiencyMode: false);
            taskbarIcon.TrayBalloonTipClicked += new RoutedEventHandler(notifyIcon_BalloonTipClicked);
            taskbarIcon.TrayBalloonTipClosed += new RoutedEventHandler(notifyIcon_BalloonTipClosed);

            // The download timer starts at once; the parts-update timer is built by CreateTimer,
            // which EditOptions calls when the update frequency changes.
            CreateDownloadUpdatesTimer();

            // GetDefaultScheduler is asynchronous; .Result blocks the UI thread until the
            // scheduler exists.
            scheduler = StdSchedulerFactory.GetDefaultScheduler().Result;
            scheduler.Start();

            // An automatic schedule type together with a stored next run that is already past
            // means a planned run time has gone by; the user is asked whether to install now.
            DateTime? nextrun = TryParseDateTime(ConfigurationManager.AppSettings["updateInstallationNextRun"]);
            if (installationsSheduled() && nextrun.HasValue && nextrun.Value < DateTime.Now)
            {
                if (MessageBox.Show("Uno o più aggiornamenti pianificati non sono stati eseguiti. Si vuole procedere adesso agli aggiornamenti?"+
                    "\nLa procedura potrebbe richiedere diversi minuti e bloccare fino al temine l'accesso alla banca dati veicoli a tutte le postazioni di Oltre." +
                    "\nVuoi continuare?", "Installazione aggiornamenti", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
                {
                    ExecuteUpdateThread();
                }
            }
            else if (!installationsSheduled() && VehiclesDbUpdateClient.HaveDatabaseUpdatesBeenDownloaded())
            {
                // With no automatic schedule but downloaded updates waiting, the user is offered
                // to set up an installation schedule instead.
                if (MessageBox.Show("Sono stati scaricati degli aggiornamenti di banca dati che devono essere installati. Confermi di voler creare una pianificazione dell'installazione nel momento nel quale il programma non è utilizzato?", "Installazione aggiornamenti banca dati", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
                {
                    EditInstallationSchedule();
                }
            }
            // Runs after the dialogs, so a schedule just saved by EditInstallationSchedule becomes
            // a live trigger; a stored start in the past is moved forward by FutureNextStartTime.
            CreateUpdateTrigger();
        }

        /// <summary>
        /// Any value outside 1, 2 and 3, including a missing key read as null, means manual
        /// installation.
        /// </summary>
        private bool installationsSheduled()
        {
            String scheduleType = ConfigurationManager.AppSettings["updateInstallationScheduleType"];

            // manual type id 0, installation inizialized by user.
            // days of week, installation started automatically at preset date time
            if (scheduleType == "1" || scheduleType == "2" || scheduleType == "3") //by interval of days, by day of the week and time and by minute
                return true;
            return false;

        }

        /// <summary>
        /// Starts DoUpdate unless an install or a combined download-and-install is already running;
        /// DoUpdate clears the field at its end.
        /// </summary>
        public void ExecuteUpdateThread()
        {
            if (UpdateThread != null)
                return;
            UpdateThread = new Thread(DoUpdate);
            UpdateThread.Start();
        }
        #endregion


        /// <summary>
        /// Rebuilds the parts-update timer; the old one is stopped first so two timers do not fire
        /// together.
        /// </summary>
        public void CreateTimer()
        {
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
                dispatcherTimer = null;
            }
            // Int32.Parse throws if updateFrequency is missing or not an integer. The value is in
            // hours, so 24 gives one tick per day.
            Int32 updFrq = Int32.Parse(ConfigurationManager.AppSettings["updateFrequency"]);
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(updFrq, 0, 0); // h,m,s
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Each tick starts a fresh thread; no busy field guards the parts update.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            Thread partsUpdateThread = new Thread(DoPartsUpdate);
            partsUpdateThread.Start();
        }


        /// <summary>
        /// Runs the parts update with a fresh client that shares this logger, logs start, installed
        /// parts and end, and shows a notification when at least one part update was installed.
        /// Exceptions are logged and nothing is shown to the user.
        /// </summary>
        public void DoPartsUpdate()
        {

            Log logger = new Log();
            try
            {
                VehiclesDbUpdateClient service = new VehiclesDbUpdateClient() ;
                logger.ReportMessage(String.Format("{0} Iniziato aggiornamento parti", DateTime.Now));
                service.log = logger;
                service.UpdateParts();
                logger.ReportInstalledUpdates(service.installedPartsUpdates);
                logger.ReportMessage(String.Format("{0} Aggiornamento parti Terminato", DateTime.Now));
                if (service.installedPartsUpdates.Count > 0)
                    taskbarIcon.ShowNotification("DRAROTEC", "Sono stati installati nuovi aggiornamenti di Banca Dati Veicoli", NotificationIcon.Info);
            }
            catch (Exception ex)
            {
                logger.ReportException(ex);
            }
            return;
        }


        /// <summary>
        /// Installs downloaded database updates on UpdateThread. The field is cleared after the
        /// try/catch, so a failure still frees ExecuteUpdateThread for a later run.
        /// </summary>
        private void DoUpdate()
        {

            Log logger = new Log();
            try
            {
                VehiclesDbUpdateClient service = new VehiclesDbUpdateClient();
                logger.ReportMessage(String.Format("{0} DoDatabaseUpdate(): Iniziato aggiornamento database", DateTime.Now));
                service.log = logger;
                service.Update();
                logger.ReportMessage(String.Format("{0} DoDatabaseUpdate(): Aggiornamento database Terminato", DateTime.Now));
                if (service.installedDatabaseUpdates.Count > 0)
                    taskbarIcon.ShowNotification("DRAROTEC", "Sono stati installati nuovi aggiornamenti di Banca Dati Veicoli", NotificationIcon.Info);
            }
            catch (Exception ex)
            {
                logger.ReportException(ex);
                taskbarIcon.ShowNotification("DRAROTEC", "Si sono verificati dei problemi durante l'installazione di nuovi aggiornamenti di Banca Dati Veicoli. Consultare il file di log per avere maggiorni informazioni", NotificationIcon.Info);
            }
            UpdateThread = null;
            return;
        }

        /// <summary>
        /// Downloads updates on DownloadThread. When anything arrives, balloonTipId is set to 1
        /// before the notification so the click handler can tell a download balloon apart.
        /// </summary>
        private void DoDownloadDatabaseUpdates()
        {

            Log logger = new Log();
            try
            {
                VehiclesDbUpdateClient service = new VehiclesDbUpdateClient();
                logger.ReportMessage(String.Format("{0} Iniziato download database updates", DateTime.Now));
                service.log = logger;
                service.DownloadDatabaseUpdates();
                logger.ReportMessage(String.Format("{0} Terminato download database updates", DateTime.Now));
                if (service.downloadedUpdates.Count > 0)
                {
                    balloonTipId = 1;
                    taskbarIcon.ShowNotification("DRAROTEC", "Sono stati scaricati nuovi aggiornamenti di Banca Dati Veicoli e sono pronti per essere installati. clicca per installare o pianificare l'installazione.", NotificationIcon.Info);

                }
            }
            catch (Exception ex)
            {
                logger.ReportException(ex, "DoDownloadDatabaseUpdates");
                taskbarIcon.ShowNotification("DRAROTEC", "Si sono verificati dei problemi durante lo scarico di nuovi aggiornamenti di Banca Dati Veicoli. Consultare il file di log per avere maggiorni informazioni", NotificationIcon.Info);
            }
            // Cleared after both success and failure so the next timer tick can start a download.
            DownloadThread = null;
            return;
        }

        /// <summary>
        /// Refuses to start if either worker is busy, then uses a single thread for both roles.
        /// </summary>
        public void ExecuteDownloadAndInstallThread()
        {
            if (DownloadThread != null || UpdateThread != null)
                return;
            UpdateThread = DownloadThread = new Thread(DoDownloadAndInstallUpdates);
            DownloadThread.Start();
        }

        /// <summary>
        /// Downloads and then installs in sequence with one client; the notification text depends
        /// on what happened.
        /// </summary>
        private void DoDownloadAndInstallUpdates()
        {

            Log logger = new Log();
            try
            {
                VehiclesDbUpdateClient service = new VehiclesDbUpdateClient();
                logger.ReportMessage(String.Format("{0} Iniziato download e installazione degli aggiornamenti", DateTime.Now));
                service.log = logger;
                service.DownloadDatabaseUpdates();
                service.Update();
                logger.ReportMessage(String.Format("{0} DoDatabaseUpdate(): Aggiornamento database Terminato", DateTime.Now));

                // Example: 2 downloaded and 0 installed gives "Nuovi aggiornamenti di Banca Dati
                // Veicoli sono stati scaricati correttamente."; both non-zero gives "... scaricati
                // e installati correttamente."; with both zero the text is built but not shown,
                // because of the check below.
                StringBuilder stbmsg = new StringBuilder(100);
                stbmsg.Append("Nuovi aggiornamenti di Banca Dati Veicoli sono stati");
                if ( service.downloadedUpdates.Count > 0)
                    stbmsg.Append(" scaricati");
                if ( service.installedDatabaseUpdates.Count > 0)
                {
                    if (service.downloadedUpdates.Count > 0)
                        stbmsg.Append(" e");
                    stbmsg.Append(" installati");
                }
                stbmsg.Append(" correttamente.");

                if (service.downloadedUpdates.Count > 0 || service.installedDatabaseUpdates.Count > 0)
                {
                    balloonTipId = 1;
                    taskbarIcon.ShowNotification("DRAROTEC", stbmsg.ToString(), NotificationIcon.Info);
                }
            }
            catch (Exception ex)
            {
                logger.ReportException(ex, "DoDownloadAndInstallUpdates");
                taskbarIcon.ShowNotification("DRAROTEC", "Si sono verificati dei problemi durante l'installazione di nuovi aggiornamenti di Banca Dati Veicoli. Consultare il file di log per avere maggiorni informazioni", NotificationIcon.Info);
            }
            // Both fields pointed to this thread and are released together.
            UpdateThread = DownloadThread = null;
            return;
        }

        /// <summary>
        /// Returns the download interval in ticks. A missing, non-numeric or zero setting falls
        /// back to TimeSpan.TicksPerHour, 36,000,000,000 ticks, which is one hour.
        /// </summary>
        private Int64 downloadUpdateFrequency()
        {
            Int64 dwuFrq=0;
            try
            {
                dwuFrq = Int64.Parse(ConfigurationManager.AppSettings["downloadUpdateFrequency"]);
            }
            catch (Exception)
            {
                dwuFrq=0;
            }
            if (dwuFrq == 0)
                dwuFrq = TimeSpan.TicksPerHour;  //  1 ora
            return dwuFrq;

        }


        /// <summary>
        /// Replaces the download timer; stopping the old one first keeps its Tick from firing after
        /// it is dropped. Called from the constructor and from EditOptions when the download
        /// frequency changes.
        /// </summary>
        public void CreateDownloadUpdatesTimer()
        {
            if (dispatcherDownloadUpdatesTimer != null)
            {
                dispatcherDownloadUpdatesTimer.Stop();
                dispatcherDownloadUpdatesTimer = null;
            }
            dispatcherDownloadUpdatesTimer = new DispatcherTimer();
            dispatcherDownloadUpdatesTimer.Tick += new EventHandler(dispatcher_DownloadDatabaseUpdates_Timer_Tick);
            // TimeSpan(long) takes ticks, so a setting of 18,000,000,000 gives 30 minutes.
            dispatcherDownloadUpdatesTimer.Interval = new TimeSpan(downloadUpdateFrequency()); // ticks
            dispatcherDownloadUpdatesTimer.Start();
        }

        /// <summary>
        /// Each tick only requests a download; ExecuteDownloadThread skips the request while one is
        /// running.
        /// </summary>
        private void dispatcher_DownloadDatabaseUpdates_Timer_Tick(object sender, EventArgs e)
        {
            ExecuteDownloadThread();
        }

        /// <summary>
        /// Checks only DownloadThread, so a plain download can begin while DoUpdate is installing;
        /// a combined run blocks it because it sets DownloadThread too.
        /// </summary>
        public void ExecuteDownloadThread()
        {
            if (DownloadThread != null)
                return;
            DownloadThread = new Thread(DoDownloadDatabaseUpdates);
            DownloadThread.Start();
        }        
        /// <summary>
        /// Asks the service whether updates exist and shows a notification if they do; it downloads
        /// nothing and leaves the busy fields untouched. Errors are only logged.
        /// </summary>
        public void DoCheckUpdates()
        {

            Log logger = new Log();
            try
            {
                VehiclesDbUpdateClient service = new VehiclesDbUpdateClient();
                logger.ReportMessage(String.Format("{0} Iniziato controllo dispoibilità aggiornamenti", DateTime.Now));
                service.log = logger;
                if (service.ExistDatabaseUpdates())
                {
                    taskbarIcon.ShowNotification("DRAROTEC", "Sono disponibili nuovi aggiornamenti di Banca Dati Veicoli.", NotificationIcon.Info);
                }
                logger.ReportMessage(String.Format("{0} DoCheckUpdates Terminato", DateTime.Now));

            }
            catch (Exception ex)
            {
                logger.ReportException(ex, "DoCheckUpdates");
            }
            return;
        }



        /// <summary>
        /// Both branches end with balloonTipId at 0, so a click on any balloon just clears the
        /// download marker.
        /// </summary>
        private void notifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            if (balloonTipId == 1)
            {
                balloonTipId = 0;
                return;
            }
            balloonTipId = 0;
        }

        /// <summary>
        /// Parses with the current culture. Null, empty or unparseable text makes DateTime.Parse
        /// throw; the exception is swallowed and null is returned, which callers handle with ?? or
        /// HasValue.
        /// </summary>
        private DateTime? TryParseDateTime(String registredValues)
        {
            try
            {
                return DateTime.Parse(registredValues);
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Closing the balloon also clears the marker, so a later click is not taken for a download
        /// balloon.
        /// </summary>
        private void notifyIcon_BalloonTipClosed(object sender, EventArgs e)
        {
            balloonTipId = 0;
        }

        /// <summary>
        /// Maps a comma list of day numbers, 0 for Sunday to 6 for Saturday, to DayOfWeek values
        /// after trimming spaces. More than seven entries gives null; unknown entries are ignored
        /// and duplicates collapse in the set, so "1, 3,3,9" gives Monday and Wednesday.
        /// </summary>
        private DayOfWeek[] DaysOfWeek(String commaSepDaysOfWeek)
        {
            HashSet<DayOfWeek> hdows = new HashSet<DayOfWeek>() ;
            String[] dows = commaSepDaysOfWeek.Split(',');
            if (dows.Length > 7)
                return null;
            foreach (var item in dows)
            {
                var dow = item.Trim();
                if (dow == "0")
                {
                    hdows.Add(DayOfWeek.Sunday);
                }
                else
                    if (dow == "1")
                {
                    hdows.Add(DayOfWeek.Monday);
                }
                else
                    if (dow == "2")
                {
                    hdows.Add(DayOfWeek.Tuesday);
                }
                else
                    if (dow == "3")
                {
                    hdows.Add(DayOfWeek.Wednesday);
                }
                else
                    if (dow == "4")
                {
                    hdows.Add(DayOfWeek.Thursday);
                }
                else
                    if (dow == "5")
                {
                    hdows.Add(DayOfWeek.Friday);
                }
                else
                    if (dow == "6")
                {
                    hdows.Add(DayOfWeek.Saturday);
                }
            }
            return hdows.ToArray();

        }

        /// <summary>
        /// Takes the same input as DaysOfWeek but builds the Quartz cron day-of-week field, where 1
        /// is Sunday, so each number moves up by one: "0,3" becomes "1,4". More than seven entries
        /// gives null, unknown entries are skipped and duplicates are kept.
        /// </summary>
        private String DaysOfWeekForCronExpressions(String commaSepDaysOfWeek)
        {
            StringBuilder stb =new StringBuilder(100);
            String[] dows = commaSepDaysOfWeek.Split(',');
            if (dows.Length > 7)
                return null;
            foreach (var item in dows)
            {
                var dow = item.Trim();
                if (dow == "0")
                {
                    if (stb.Length > 0)
                        stb.Append(',');
                    stb.Append('1');
                }
                else
                    if (dow == "1")
                {
                    if (stb.Length > 0)
                        stb.Append(',');
                    stb.Append('2');
                }
                else
                    if (dow == "2")
                {
                    if (stb.Length > 0)
                        stb.Append(',');
                    stb.Append('3');
                }
                else
                    if (dow == "3")
                {
                    if (stb.Length > 0)
                        stb.Append(',');
                    stb.Append('4');
                }
                else
                    if (dow == "4")
                {
                    if (stb.Length > 0)
                        stb.Append(',');
                    stb.Append('5');
                }
                else
                    if (dow == "5")
                {
                    if (stb.Length > 0)
                        stb.Append(',');
                    stb.Append('6');
                }
                else
                    if (dow == "6")
                {
                    if (stb.Length > 0)
                        stb.Append(',');
                    stb.Append('7');
                }
            }
            return stb.ToString();

        }

        /// <summary>
        /// Moves a past start to its next future fire time under the schedule already set on the
        /// builder; null, or a start at or after now, comes back unchanged. Otherwise a temporary
        /// trigger starting there is stepped with GetFireTimeAfter until it passes now: with a
        /// 7-day interval and a start 10 days ago the steps are 3 days ago, then 4 days ahead. It
        /// also sets StartAt on the shared builder, which the callers overwrite afterwards.
        /// </summary>
        private static DateTimeOffset? FutureNextStartTime(DateTimeOffset? nextStartTime, TriggerBuilder triggerBuilder)
        {
            if (nextStartTime == null)
                return nextStartTime;
            if (nextStartTime >= DateTime.Now)
                return nextStartTime;
            ITrigger tmpTrigger;
            
            triggerBuilder.StartAt(nextStartTime.Value.ToUniversalTime());
            tmpTrigger = triggerBuilder.Build();
            while (nextStartTime < DateTime.Now)
            {
                nextStartTime = tmpTrigger.GetFireTimeAfter(nextStartTime.Value.ToUniversalTime());
            }
            return nextStartTime;
        }

        /// <summary>
        /// Rebuilds the installation schedule from appSettings. Any previous trigger is unscheduled
        /// first, a manual type leaves no trigger, and types 1, 2 and 3 build calendar, cron and
        /// simple schedules. The job and trigger are then registered and the next run is written
        /// back to the config; any exception is shown in a message box instead of propagating.
        /// </summary>
        public void CreateUpdateTrigger()
        {
            try
            {
                Log logger = new Log();
                if (trigger != null)
                {
                    scheduler.UnscheduleJob(trigger.Key);
                    trigger = null;
                    job = null;
                }

                String scheduleType = ConfigurationManager.AppSettings["updateInstallationScheduleType"];

                // manual type id 0, installation inizialized by user.
                if (scheduleType != "1" && scheduleType != "2" && scheduleType != "3") // nessun aggiornamento automatico scelto
                    return;

                // Fixed identity, so each rebuild produces a trigger with the same key, which the
                // unschedule above removes first.
                TriggerBuilder triggerBuilder = TriggerBuilder
                  .Create()
                  .WithIdentity("aggiornamento");


                if (scheduleType == "1") //by interval of days
                {
                    DateTime defaultDate = DateTime.Now;
                    // Starts from the stored next run or, when that is missing or unparseable,
                    // from now.
                    DateTime startTime = TryParseDateTime(ConfigurationManager.AppSettings["updateInstallationNextRun"]) ?? defaultDate;
                    DateTime startAt = startTime.ToUniversalTime();
                    Int32 dayInterval;
                    // A non-numeric day interval ends here with the old trigger already removed,
                    // so no automatic installation stays scheduled.
                    if (!Int32.TryParse(ConfigurationManager.AppSettings["updateInstallationDayInterval"], out dayInterval))
                        return;
                    // The schedule is set once so FutureNextStartTime can compute fire times, then
                    // set again with the resulting future start.
                    triggerBuilder.WithCalendarIntervalSchedule(x => x
                            .WithIntervalInDays(dayInterval)
                        )
                    .StartAt(startAt);
                    DateTimeOffset? _nextStartTime = FutureNextStartTime(startAt, triggerBuilder);

                    // StartAt receives the future time as a UTC DateTime; _nextStartTime has a
                    // value because startAt always has one.
                    triggerBuilder.WithCalendarIntervalSchedule(x => x
                             .WithIntervalInDays(dayInterval)
                     )
                     .StartAt(_nextStartTime.Value.LocalDateTime.ToUniversalTime());

                }
                else
                    if (scheduleType == "2")//by days of th eweek and time
                    {
                    String daysOfweek = ConfigurationManager.AppSettings["updateInstallationOnDaysOfTheWeek"];
                    DayOfWeek[] doW = DaysOfWeek(daysOfweek);

                    // Only the hour and minute of the stored time reach the expression, whose
                    // seconds field is fixed at 0; a missing or unreadable time gives midnight.
                    DateTime? startTime = TryParseDateTime(ConfigurationManager.AppSettings["updateInstallationOnDaysOfTheWeekAtTime"]);
                    Int32 H = 0, M = 0, s = 0;
                    if (startTime != null)
                    {
                        H = startTime.Value.Hour;
                        M = startTime.Value.Minute;
                        s = startTime.Value.Second;
                    }
                    String commaSepDaysOfWeek = DaysOfWeekForCronExpressions(daysOfweek);
                    // Quartz fields are seconds, minutes, hours, day of month, month, day of week
                    // and year. With 09:30 and days "1,5" this gives "0 30 9 ? * 2,6 *", Monday
                    // and Friday at 09:30.
                    triggerBuilder.WithCronSchedule(String.Format("0 {0} {1} ? * {2} *", M, H, commaSepDaysOfWeek));

                }
                else
                    if (scheduleType == "3") //by minute
                    {
                        DateTime defaultDate = DateTime.Now;
                        DateTime startTime = TryParseDateTime(ConfigurationManager.AppSettings["updateInstallationNextRun"]) ?? defaultDate;
                        DateTime startAt = startTime.ToUniversalTime();
                        Int32 minutes;
                        // A non-numeric minute interval leaves no trigger, as in the day-interval
                        // case.
                        if (!Int32.TryParse(ConfigurationManager.AppSettings["updateInstallationMinuteInterval"], out minutes))
                            return;

                        // Repeats every given number of minutes without end; 60 fires hourly from
                        // the start time.
                        triggerBuilder.WithSimpleSchedule(x => x
                                .WithIntervalInMinutes(minutes)
                                .RepeatForever()
                        );

                        DateTimeOffset?  _nextStartTime = FutureNextStartTime(startAt, triggerBuilder);
                        triggerBuilder.WithSimpleSchedule(x => x
                             .WithIntervalInMinutes(minutes)
                             .RepeatForever()
                     )
                     .StartAt(_nextStartTime.Value.LocalDateTime.ToUniversalTime());
                }

                // Whichever branch ran, the builder carries the schedule and start time that were
                // set last.
                trigger = triggerBuilder.Build();


                // UpdateDataBaseJob is the job Quartz runs at each fire time of the trigger.
                job = JobBuilder
                  .Create<UpdateDataBaseJob>()
                  .WithIdentity("UpdateJob", "group1")
                  .Build();

                scheduler.ScheduleJob(job, trigger);
                // Writes the next fire time to updateInstallationNextRun, which the startup check
                // for missed runs and the schedule dialog read.
                UpdateNextRun();

                logger.ReportMessage(String.Format("{0} Creato trigger di aggiornamento ", DateTime.Now));
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Impossibile creare la pianificazione degli aggiornamenti. Motivo:\n{0}", ex.Message), "Installazione aggiornamenti banca dati", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }

        }


        /// <summary>
        /// Compute the related schedules of the trigger
        /// </summary>
        /// <param name="n">Number of future schedules that is desirable to know</param>
        /// <returns></returns>
        public List<DateTime> ListSchedules(int n)
        {
            List<DateTime> sch = new List<DateTime>();
            // Counting starts from now in UTC, and each fire time is the one after the previous,
            // converted to local time; n = 3 with an hourly trigger gives the next three hourly
            // times. trigger must be set and must have n further fire times, since a null result
            // fails at .Value.
            DateTimeOffset? nxt = new DateTimeOffset(DateTime.Now.ToUniversalTime());
            for (int i = 0; i < n; i++)
            {
                nxt = trigger.GetFireTimeAfter(nxt);
                sch.Add(nxt.Value.LocalDateTime);
            }
            return sch;
        }

        /// <summary>
        /// Update the next run in app settings
        /// this method is to notify changes of next run.
        /// </summary>
        public void UpdateNextRun()
        {

            // Nothing to store when no automatic schedule exists.
            if (trigger == null)
                return;
            // If no fire time remains, the null nullable formats as an empty string, which
            // TryParseDateTime later reads as null.
            DateTimeOffset? nxt = trigger.GetFireTimeAfter(new DateTimeOffset(DateTime.Now.ToUniversalTime()));
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            ConfigUtils.SetAppSetting(config, "updateInstallationNextRun", nxt.ToString());
            // Save writes the file and RefreshSection drops the cached appSettings, so later
            // ConfigurationManager.AppSettings reads return the new value.
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");

        }

        /// <summary>
        /// The 1x1 transparent window at the screen corner, without a taskbar entry, is shown and
        /// closed at once, so nothing visible remains.
        /// </summary>
        private void createWpfBugWindow()
        {
            // WPF BUG fix to fix notification position to do before next balloon creation.
            Window wpfBugWindow = new Window
            {
                AllowsTransparency = true,
                Background = System.Windows.Media.Brushes.Transparent,
                WindowStyle = WindowStyle.None,
                Top = 0,
                Left = 0,
                Width = 1,
                Height = 1,
                ShowInTaskbar = false
            };
            wpfBugWindow.Show();
            wpfBugWindow.Close();

        }

        /// <summary>
        /// Adds nothing to the base startup.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

        }

        /// <summary>
        /// Makes sure the database path and the download folder are known, prompting through the
        /// options window when either is missing.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            CheckBancadatiPath();
            CheckdownloadFolder();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Stops the Quartz scheduler when the application exits.
            if (scheduler != null)
            {
                scheduler.Shutdown();
            }
        }

        /// <summary>
        /// Lookup order: the BancaDatiPath setting, then a value under the 32-bit registry view of
        /// HKLM; if both are blank the user is told and the options window opens.
        /// </summary>
        private void CheckBancadatiPath()
        {
            String bdpath = ConfigurationManager.AppSettings["BancaDatiPath"];
            if (String.IsNullOrWhiteSpace(bdpath))
            {
                // Registry.GetValue returns the given default "" when the value is missing and
                // null when the key is missing; both fail the blank check.
                bdpath = (String)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Drarotec S.r.l.\Oltre3D_BancaDati", "BancaDati_Dir", "");
                if (String.IsNullOrWhiteSpace(bdpath))
                {
                    MessageBox.Show("Attenzione!\nIl percorso contenente i file di banca dati è sconosciuto. Compilare il corrispondente campo nella finestra delle opzioni e confermare.\nSe non si è sicuri, il percorso può essere verificato nel programma di preventivazione dal menù Opzioni/Opzioni Generali.", "Installazione aggiornamento banca dati", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    EditOptions();
                }
                else
                {
                    Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    ConfigUtils.SetAppSetting(config, "BancaDatiPath", bdpath);
                }
            }

        }

        /// <summary>
        /// Directory of the running executable's main module.
        /// </summary>
        private String getCurrentDirectory()
        {
            return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

        }

        /// <summary>
        /// A missing, empty or nonexistent downloadFolder is replaced by an "aggiornamenti" folder
        /// beside the executable, saved and refreshed at once.
        /// </summary>
        private void CheckdownloadFolder()
        {
            String downloadDir = ConfigurationManager.AppSettings["downloadFolder"];
            // in original config fileis empty check if folder exists
            if (!Directory.Exists(downloadDir)) // this is only first config time
            {
                downloadDir = Path.Combine(getCurrentDirectory(), "aggiornamenti");
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                config.AppSettings.Settings["downloadFolder"].Value = downloadDir;
                config.Save();
                ConfigurationManager.RefreshSection("appSettings");

                // The folder is not created here, so when it does not exist the user must choose a
                // path in the options window.
                if (!Directory.Exists(downloadDir)) // if user editing conf directory has not been created.
                {
                    MessageBox.Show("Attenzione!\nLa cartella di Download dei file degli aggiornamenti di banca dati non esiste. Inserire un percorso valido.", "Installazione aggiornamento banca dati DRAROTEC", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    EditOptions();
                }
            }

        }

        /// <summary>
        /// Shows the options window filled from the current config and, on OK, writes every value
        /// back; returns true only when the user confirmed.
        /// </summary>
        public bool EditOptions()
        {

            OptionsWindow ow = new OptionsWindow();

            ow.serverFtp = ConfigurationManager.AppSettings["ftpServer"];
            ow.serverFtpFolder = ConfigurationManager.AppSettings["ftpServerFolder"];
            ow.userName = ConfigurationManager.AppSettings["ftpServerUserName"];
            ow.password = ConfigurationManager.AppSettings["ftpServerPassword"];
            ow.downloadFolder = ConfigurationManager.AppSettings["downloadFolder"];
            // int.Parse throws if updateFrequency is missing or not an integer.
            ow.updateFrequency = int.Parse(ConfigurationManager.AppSettings["updateFrequency"]);
            // The window edits hours: 36,000,000,000 ticks show as 1 and 18,000,000,000 as 0.5;
            // the save multiplies by TicksPerHour again to get ticks.
            ow.DownloadUpdateFrequency = this.downloadUpdateFrequency() / (decimal)(TimeSpan.TicksPerHour);
            // Previous values are kept so that only the timers whose frequency changed are
            // rebuilt.
            int prevUf = ow.updateFrequency;
            decimal prevDUp = ow.DownloadUpdateFrequency;
            // The connection string is parsed so that just its DataSource is shown and later
            // replaced.
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["BancaDati"].ConnectionString);
            ow.sqlServer = csb.DataSource;
            ow.BancaDatiPath = ConfigurationManager.AppSettings["BancaDatiPath"];


            bool? result = ow.ShowDialog();
            if (result == true)
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                // The running settings are read-only, so the values are written into the file.
                // Each key must already exist in the file, because Settings[key] is indexed directly.
                config.AppSettings.Settings["ftpServer"].Value = ow.serverFtp;
                config.AppSettings.Settings["ftpServerFolder"].Value = ow.serverFtpFolder;
                config.AppSettings.Settings["ftpServerUserName"].Value = ow.userName;
                config.AppSettings.Settings["ftpServerPassword"].Value = ow.password;
                config.AppSettings.Settings["downloadFolder"].Value = ow.downloadFolder;
                config.AppSettings.Settings["updateFrequency"].Value = ow.updateFrequency.ToString();
                config.AppSettings.Settings["downloadUpdateFrequency"].Value = ((long)(ow.DownloadUpdateFrequency * TimeSpan.TicksPerHour)).ToString();
                config.AppSettings.Settings["BancaDatiPath"].Value = ow.BancaDatiPath;

                // Only the server changes; the builder writes back the other parts of the original
                // connection string.
                csb.DataSource = ow.sqlServer;

                ((ConnectionStringsSection)config.GetSection("connectionStrings")).ConnectionStrings["BancaDati"].ConnectionString = csb.ToString();
                config.Save();
                // Both sections are refreshed so later reads see the saved values.
                ConfigurationManager.RefreshSection("connectionStrings");
                ConfigurationManager.RefreshSection("appSettings");


                if (prevUf != ow.updateFrequency)
                    CreateTimer();
                if (prevDUp != ow.DownloadUpdateFrequency)
                    this.CreateDownloadUpdatesTimer();
                return true;
            }
            return false;
        }


        /// <summary>
        /// This function check that configuration file structure is correct.
        /// </summary>
        private static void UpdateExeConfig()
        {

            // check if configuration have all keys
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // A missing downloadUpdateFrequency key is taken as a config from before these
            // settings existed, and all newer keys are added with defaults: download every hour,
            // manual schedule type 0, a 7-day interval, Monday as schedule day, a 60-minute
            // interval and a download folder beside the executable.
            KeyValueConfigurationCollection settings = config.AppSettings.Settings;

            // check if configuration version belong to the new version.
            if (settings["downloadUpdateFrequency"] == null)
            { //assume the config do not exist
                settings.Add("downloadUpdateFrequency", TimeSpan.TicksPerHour.ToString()); //1 hour in ticks
                settings.Add("updateInstallationCronExpression", "");
                settings.Add("updateInstallationScheduleType", @"0");
                settings.Add("updateInstallationNextRun", "06/11/2017 18:00:00");
                settings.Add("updateInstallationDayInterval", "7");
                settings.Add("updateInstallationOnDaysOfTheWeek", "1");
                settings.Add("updateInstallationOnDaysOfTheWeekAtTime", "06/11/2017 09:00:00");
                settings.Add("updateInstallationMinuteInterval", "60");
                settings.Add("downloadFolder", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "aggiornamenti"));
                settings.Add("BancaDatiPath", "");
                // Modified mode saves the changed entries, and the refresh lets the constructor
                // read the new keys.
                config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(config.AppSettings.SectionInformation.Name);
            }
            // Then runs the external config updater if it is present.
            ExecUpdateExeConfig();
        }

        private static bool ExecUpdateExeConfig()
        {
            // Looks for VehiclesDbUpdExeConfigUpdate.exe in the assembly's directory; when it is
            // absent the method returns true without doing anything.
            DirectoryInfo exeDir = Directory.GetParent(Assembly.GetExecutingAssembly().Location);
            StringBuilder strb = new StringBuilder();
            strb.Append(exeDir.FullName).Append(@"\").Append("VehiclesDbUpdExeConfigUpdate.exe");
            if (!File.Exists(strb.ToString()))
                return true;
            // Both paths are quoted so spaces survive; the current executable's path is the single
            // argument, stderr is redirected and no window opens.
            strb.Insert(0, "\"").Append("\"");
            ProcessStartInfo psi = new ProcessStartInfo(strb.ToString());
            StringBuilder strbargs = new StringBuilder();
            strbargs.Append(" \"").Append(Process.GetCurrentProcess().MainModule.FileName).Append("\"");
            // VehiclesDbUpdExeConfigUpdate.exe "VehiclesDbUpdateClientApp\bin\Debug\VehiclesDbUpdateClientApp.exe.config"
            psi.Arguments = strbargs.ToString();
            psi.RedirectStandardError = true;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            StringBuilder errors = new StringBuilder();
            // The result is whatever SystemProcessUtility.StartProcess returns.
            return SystemProcessUtility.StartProcess(psi, true, SystemProcessUtility.MessageMode.Console, errors);
        }

        /// <summary>
        /// Loads the schedule fields into the dialog, with defaults "0" for type and "1" for day
        /// interval, and on OK saves them and refreshes appSettings. The trigger is not rebuilt
        /// here; the constructor calls CreateUpdateTrigger afterwards.
        /// </summary>
        private void EditInstallationSchedule()
        {
            UpdateInstallationScheduleWindow isw = new UpdateInstallationScheduleWindow();
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            isw.ScheduleType = ConfigUtils.GetAppSetting(config, "updateInstallationScheduleType", "0");
            isw.NextRun = TryParseDateTime(ConfigUtils.GetAppSetting(config, "updateInstallationNextRun"));//  is refreshed from trigger each modification
            isw.dayInterval = ConfigUtils.GetAppSetting(config, "updateInstallationDayInterval", "1");
            isw.OnDaysOfTheWeek = ConfigUtils.GetAppSetting(config, "updateInstallationOnDaysOfTheWeek");
            isw.OnDaysOfTheWeekAtTime = TryParseDateTime(ConfigUtils.GetAppSetting(config, "updateInstallationOnDaysOfTheWeekAtTime"));
            bool? result = isw.ShowDialog();
            if (result == true)
            {
                ConfigUtils.SetAppSetting(config, "updateInstallationScheduleType", isw.ScheduleType);
                // Null dates become empty strings, which TryParseDateTime turns back into null on
                // the next read.
                ConfigUtils.SetAppSetting(config, "updateInstallationNextRun", isw.NextRun.ToString());
                ConfigUtils.SetAppSetting(config, "updateInstallationDayInterval", isw.dayInterval);
                ConfigUtils.SetAppSetting(config, "updateInstallationOnDaysOfTheWeek", isw.OnDaysOfTheWeek);
                ConfigUtils.SetAppSetting(config, "updateInstallationOnDaysOfTheWeekAtTime", isw.OnDaysOfTheWeekAtTime.ToString());
                config.Save();
                ConfigurationManager.RefreshSection("appSettings");

            }

        }


    }

}
