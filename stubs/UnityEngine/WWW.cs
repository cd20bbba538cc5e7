// Stand-in for UnityEngine.WWW: a real HTTP request (POST when there is a body, else GET) made with
// System.Net.Http in the background. isDone turns true when it ends (failed or not); error is null
// unless it failed, then the status line or the network error's message.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		static readonly HttpClient s_Client = new HttpClient();

		volatile bool m_IsDone;
		byte[] m_Bytes;
		string m_Error;

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			Task.Run(async () =>
			{
				try
				{
					var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
					if (postData != null)
						request.Content = new ByteArrayContent(postData);
					if (headers != null)
					{
						foreach (var header in headers)
						{
							if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
								request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
						}
					}
					using (HttpResponseMessage response = await s_Client.SendAsync(request).ConfigureAwait(false))
					{
						m_Bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						if (!response.IsSuccessStatusCode)
							m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
				catch (System.Exception e)
				{
					m_Error = e.Message;
				}
				finally
				{
					m_IsDone = true;
				}
			});
		}

		public bool isDone => m_IsDone;
		public string error => m_IsDone ? m_Error : null;
		public byte[] bytes => m_IsDone ? m_Bytes ?? new byte[0] : new byte[0];
	}
}
