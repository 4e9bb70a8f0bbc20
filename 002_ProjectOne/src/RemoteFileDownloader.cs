/*
 * Downloads the body at a URL as text, through one HttpClient that each instance builds on its own
 * handler.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;

namespace ProjectOne
{
	class RemoteFileDownloader
	{
		private HttpClient _httpClient;
		HttpClientHandler clientHandler = new HttpClientHandler();
		public RemoteFileDownloader()
		{
			_httpClient = new HttpClient(clientHandler);
		}
		public async Task<string> DownloadFileAsString(string fileUrl)
		{
			// Any non-success status or thrown exception returns string.Empty, so an empty result
			// may mean a failure or an empty body.
			try
			{
				HttpResponseMessage response = await _httpClient.GetAsync(fileUrl);
				if (response.IsSuccessStatusCode)
				{
					return await response.Content.ReadAsStringAsync();
				}
				else
					return string.Empty;
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}
	}
}
