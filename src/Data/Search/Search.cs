/*
 * Runs a query on a BackgroundWorker and reports the outcome through events. StartSearch stores
 * the query in lastQuery for the subclass's SearchFunction, which reads it on the worker thread.
 * WorkCompleted passes a SearchResults on to OnSearchComplete, turns errors into DownloadError and
 * ignores cancelled runs.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ChartSellaVik.Data.Search
{
	public abstract class Search
	{
		public enum SearchStatus { OK, DownloadError, ServerIsBlank }

		public class SearchResults
		{
			public List<Asset> Assets = new List<Asset>();
			public SearchStatus Status;
        }

		public delegate void SearchCompleteHandler(SearchStatus status, List<Asset> assets);
		/// <summary>
		/// Both events start with an empty handler, so they can be raised without a null check.
		/// </summary>
		public event SearchCompleteHandler OnSearchComplete = delegate { };

		public delegate void SearchStartedHandler(string search);
		public event SearchStartedHandler OnSearchStarted = delegate { };
		
		// abstract class methods
		protected abstract void SearchFunction(object sender, DoWorkEventArgs e); 
	  
		private BackgroundWorker worker;
		protected string lastQuery;
		
		public bool IsSearching { get { return worker.IsBusy; } }

		public Search()
		{
			worker = new BackgroundWorker();
			worker.WorkerSupportsCancellation = true;
			worker.DoWork += new DoWorkEventHandler(Work);
			worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkCompleted);
		}
					
		public void StartSearch(string query)
		{
			// Cancelling is only a request: the old worker keeps its handlers, and its completion
			// still raises OnSearchComplete unless SearchFunction marked it cancelled.
			StopSearch();
			
			worker = new BackgroundWorker();
			worker.WorkerSupportsCancellation = true;
			worker.DoWork += new DoWorkEventHandler(Work);
			worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkCompleted);
							
			lastQuery = query;
			worker.RunWorkerAsync();
			
			OnSearchStarted(query);
		}
		
		public void StopSearch()
		{
			if (worker != null)
				worker.CancelAsync();
		}
		
		private void Work(object sender, DoWorkEventArgs e)
		{
			SearchFunction(sender, e);
			return;
		}
		
		private void WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Cancelled)
				return;
				
			// Reading Result throws when the work failed, so Error is checked first; a result of
			// another type also becomes null.
			SearchResults results = e.Error == null ? e.Result as SearchResults : null;
			
			if (results != null)
				OnSearchComplete(results.Status, results.Assets);
			else
				OnSearchComplete(SearchStatus.DownloadError, null);
		}
	}
}
