using System;
using System.Collections;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;

/// <summary>
/// The game's HTTP client: a request runs in the background and its response is handed to
/// onResponse on the main thread, on a later frame.
/// </summary>
public class DraranorHttp
{
	public class Response
	{
		public int StatusCode;
		public string ContentType;
	}

	/// <summary>
	/// One client serves every request. A request that runs past 30 seconds fails with
	/// TaskCanceledException, which is reported as Timeout.
	/// </summary>
	static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

	public Action<DraranorHttp> onResponse;
	public Response response;
	public string text;
	public byte[] bytes;
	public string errorMessage;
	public WebExceptionStatus webException = WebExceptionStatus.Success;

	public static DraranorHttp Request(string method, string url)
	{
		return Send(new HttpRequestMessage(new HttpMethod(method), url));
	}

	/// <summary>
	/// Posts the data to the url with this content type.
	/// </summary>
	public static DraranorHttp Request(object url, byte[] data, string contentType)
	{
		var message = new HttpRequestMessage(HttpMethod.Post, (string)url) { Content = new ByteArrayContent(data) };
		message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
		return Send(message);
	}

	static DraranorHttp Send(HttpRequestMessage message)
	{
		var http = new DraranorHttp();
		Task task = http.Run(message);
		Global.instance.StartCoroutine(http.Deliver(task));
		return http;
	}

	async Task Run(HttpRequestMessage message)
	{
		try
		{
			using (HttpResponseMessage reply = await client.SendAsync(message))
			{
				bytes = await reply.Content.ReadAsByteArrayAsync();
				response = new Response { StatusCode = (int)reply.StatusCode, ContentType = reply.Content.Headers.ContentType?.ToString() };
				text = System.Text.Encoding.UTF8.GetString(bytes);
				// A non-success reply still fills bytes, text and response; errorMessage gets the
				// status code, then the body, as in "404 " followed by the body.
				if (!reply.IsSuccessStatusCode)
				{
					errorMessage = (int)reply.StatusCode + " " + text;
					webException = WebExceptionStatus.ProtocolError;
				}
			}
		}
		catch (HttpRequestException e)
		{
			errorMessage = e.Message;
			SocketException socket = e.InnerException as SocketException;
			// A failed host-name lookup reads as NameResolutionFailure; every other request
			// failure reads as ConnectFailure.
			webException = socket != null && socket.SocketErrorCode == SocketError.HostNotFound ? WebExceptionStatus.NameResolutionFailure : WebExceptionStatus.ConnectFailure;
		}
		catch (TaskCanceledException e)
		{
			errorMessage = e.Message;
			webException = WebExceptionStatus.Timeout;
		}
	}

	IEnumerator Deliver(Task task)
	{
		// This first wait means onResponse always comes on a later frame, even for a task that is
		// already done when Send returns.
		yield return null;
		while (!task.IsCompleted)
			yield return null;
		if (onResponse != null)
			onResponse(this);
	}
}
