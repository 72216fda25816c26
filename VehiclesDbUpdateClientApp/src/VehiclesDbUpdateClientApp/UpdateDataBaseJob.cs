using System;
using System.Threading.Tasks;
using System.Windows;
using Quartz;

namespace VehiclesDbUpdateClientApp {
    /// <summary>
    /// Quartz job fired by the update trigger; it runs on a scheduler thread, not the UI thread.
    /// </summary>
    public class UpdateDataBaseJob : IJob {
        #region IJob Members
        /// <summary>
        /// Execute the actual job. The job Data Map is generally available from the context via the call
        /// context.MergedJobDataMap (which merges in the JobDetail's data map with
        /// the Trigger's).
        /// </summary>
        /// <param name="context"/>
        public Task Execute(IJobExecutionContext context) {
            var log = new Log();
            log.ReportMessage(string.Format("{0} UpdateDataBaseJob::Execute Iniziato Job aggiornamento database", DateTime.Now));
            var app = (App)Application.Current;
            // Runs the update and then moves the stored next run time forward.
            app.ExecuteUpdateThread();
            app.UpdateNextRun();
            return Task.CompletedTask;
        }
        #endregion
    }
}
