/*
 * Runs a two-stage background pipeline for cache files. Validation workers call OnFileValidate for
 * each queued spec. A true result passes the spec to the update queue, where a single worker calls
 * OnFileUpdate. A spec is tracked from the moment it is queued until its stage ends, and while
 * tracked it cannot be queued again. Initalize must be called to start the workers. Each worker
 * loops until the shared token is cancelled.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace WelvoNor.CacheSystem
{
    public class CacheFileValidator
    {
        public delegate bool EventFileValidate(string fileSpec);
        public EventFileValidate OnFileValidate = null!;
        public delegate void EventFileUpdate(string fileSpec);
        public EventFileUpdate OnFileUpdate = null!;

        private LoggerInstance Log;
        SiteParams siteParams;

        /// <summary>
        /// Holds every spec that is anywhere in the pipeline; only the keys matter. A spec leaves
        /// only through ValidationComplete.
        /// </summary>
        ConcurrentDictionary<string, int> filesActivelyValidating = new();

        BlockingCollection<string> bcValidate = new BlockingCollection<string>();
        BlockingCollection<string> bcUpdate = new BlockingCollection<string>();

        /// <summary>
        /// Both kinds of worker pass this token to Take. Cancelling it ends their loops.
        /// </summary>
        CancellationTokenSource tokenSource = new();
        Task[] staleFileCheckTasks;
        Task[] updateFileTasks;

        public CacheFileValidator(SiteParams theSiteParams, Logger logger)
        {
            this.siteParams = theSiteParams;
            Log = new LoggerInstance(logger, Logger.SubSystem.CacheManager);
        }

        /// <summary>
        /// Starts one validation worker for every four connections, with a minimum of one. For
        /// example, a limit of 10 gives 2 workers, and a limit of 3 gives 0, which is raised to 1.
        /// SharePoint Online is always given 1.
        /// </summary>
        public void Initalize()
        {
            // leave some connections free for user operations
            int numValidators = siteParams.ConnectionLimit / 4;
            if (numValidators <= 0 || siteParams.IsConnectorSharePointOnline)  // Sharepoint Online does not allow simultaneous connections
                numValidators = 1;

            staleFileCheckTasks = new Task[numValidators];
            for (int worker = 0; worker < numValidators; worker++)
            {
                var workerId = worker;
                var task = new Task(() => validateWorker(workerId));
                staleFileCheckTasks[worker] = task;
                task.Start();
            }
            // Only a single thread for updated files right now
            var numUpdaters = 1;
            updateFileTasks = new Task[numUpdaters];
            for (int worker = 0; worker < numUpdaters; worker++)
            {
                var workerId = worker;
                var task = new Task(() => updateFileWorker(workerId));
                updateFileTasks[worker] = task;
                task.Start();
            }
        }
        public void Shutdown()
        {
        }


        /// <summary>
        /// Goes straight to the update stage without validation. It returns false and queues
        /// nothing when the spec is already in the pipeline.
        /// </summary>
        public bool QueueFileForUpdate(string fileSpec)
        {
            var success = false;
            if (filesActivelyValidating.TryAdd(fileSpec,1)) {
                success = true;
                Log.Debug($"Queue file for update '{fileSpec}'");
                bcUpdate.Add(fileSpec);
            }
            return success;
        }

        /// <summary>
        /// Returns false and queues nothing when the spec is already being validated or updated.
        /// </summary>
        public bool QueueFileForValidation(string fileSpec)
        {
            var success = false;
            if (filesActivelyValidating.TryAdd(fileSpec, 1))
            {
                success = true;

                Log.Debug($"Queue file for validation '{fileSpec}'");
                bcValidate.Add(fileSpec);
            }

            return success;
        }

        private void ValidationComplete(string fileSpec)
        {
            filesActivelyValidating.TryRemove(fileSpec, out _);
        }

        /// <summary>
        /// Take blocks until a spec arrives. If no OnFileValidate handler is set, needsFileUpdate
        /// stays false, so the spec is released at once.
        /// </summary>
        private void validateWorker(int workerId)
        {
            Log.Debug($"Worker thread {workerId} for file validation started");
            while (true)
            {
                string? fileSpec = null;
                try
                { 
                    fileSpec = bcValidate.Take(tokenSource.Token);
                    bool needsFileUpdate = false;
                    // actual validation check must be done by engine instance
                    // because it requires a valid cache file object to lookup the cacheFile in persist cache
                    // & cacheInfo structs
                    if (OnFileValidate != null) {
                        needsFileUpdate = OnFileValidate(fileSpec);
                    }
                    if (needsFileUpdate)
                    {
                        // The spec stays tracked while it waits in the update queue, so it cannot
                        // be queued a second time in the meantime.
                        bcUpdate.Add(fileSpec);
                    }
                    else
                    {
                        ValidationComplete(fileSpec);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Take throws this once the token is cancelled, and that ends the worker.
                    Log.Debug($"Stale file check worker thread {workerId} cancelled");
                    break;
                }
                catch (Exception ex)
                {
                    // Errors are logged, the spec being handled is released and the loop continues.
                    Log.Error($"Exception in Stale file worker thread {workerId}", ex);
                    if (fileSpec != null)
                        ValidationComplete(fileSpec);
                }
            }
        }
        /// <summary>
        /// Releases the spec after OnFileUpdate returns. If the handler throws, the catch block
        /// below releases it instead.
        /// </summary>
        private void updateFileWorker(int workerId)
        {
            Log.Debug($"Worker thread {workerId} for updating file started");
            while (true)
            {
                string? fileSpec = null;
                try
                {
                    fileSpec = bcUpdate.Take(tokenSource.Token);
                    Log.Info($"Updating stale cache file '{fileSpec}'");
                     if (OnFileUpdate != null) {
                        OnFileUpdate(fileSpec);
                    }
                    // updating file is complete
                    ValidationComplete(fileSpec);
                }
                catch (OperationCanceledException)
                {
                    Log.Debug($"Update file worker thread {workerId} cancelled");
                    break;
                }
                catch (Exception ex)
                {
                    Log.Error($"Exception in Update file worker thread {workerId}", ex);
                    if (fileSpec != null)
                        ValidationComplete(fileSpec);
                }
            }
        }
    }
}
