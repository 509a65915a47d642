/*
 * Supplies the search work for the base class: it encodes lastQuery, fetches the server's reply
 * and parses it into assets. It leaves a SearchResults in e.Result for the base class's completion
 * handler. Cancellation is checked after each slow step, so a superseded search stops early.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;
using ChartSellaVik.Helper;

namespace ChartSellaVik.Data.Search
{
	public class SellaVikSearch : Search
	{			
		#region Helper Methods

		/// <summary>
		/// The text goes to UTF-8 bytes and then to Base64; e.g. "ab" becomes "YWI=".
		/// </summary>
		public static string EncodeTo64(string toEncode)
		{
			byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(toEncode);
			return System.Convert.ToBase64String(toEncodeAsBytes);
		}

		#endregion

		protected override void SearchFunction(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker = sender as BackgroundWorker;
			string url = "http://www.search-service.example/data/access/search.php?query={0}";
			string b64 = EncodeTo64(lastQuery);
			// Base64 can contain +, / and =, so it is escaped again for the query string; e.g.
			// "YWI=" becomes "YWI%3D".
			url = String.Format(url, Uri.EscapeDataString(b64));            

			Debug.WriteLine("URL: " + url);
			
			if (worker.CancellationPending)
			{
				e.Cancel = true;
				return;
			}
							
			WebReturn webReturn = SellaVik.LoopGetStringFromServer(url);
            
			Debug.WriteLine("Server Response:\n" + webReturn.Return);
			
			if (worker.CancellationPending)
			{
				e.Cancel = true;
				return;
			}
						
			if (webReturn.Status == WebStatus.ServerIsBlank)
			{
				Debug.WriteLine("The server didn't give anything....");
				e.Result = new SearchResults() { Status = SearchStatus.ServerIsBlank };
				return;
			}
			// A database failure on the server gets the same status as a blank reply.
			if (webReturn.Status == WebStatus.ServerCannotContactDatabase)
			{
				Debug.WriteLine("Server said it couldn't connect to database.");
				e.Result = new SearchResults() { Status = SearchStatus.ServerIsBlank };
				return;
			}
			
			List<Asset> assets = SellaVik.AssetsFromServerResponse(webReturn.Return);
			
            if (worker.CancellationPending)
			{
				e.Cancel = true;
				return;
			}
			
			Debug.WriteLine("Retrieved: " + assets.Count);
			
			e.Result = new SearchResults() { Assets = assets, Status = SearchStatus.OK };
		}
	}
}
