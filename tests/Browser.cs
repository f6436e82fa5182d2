/*
 * Fetches pages from the local admin site and submits the form on the current page. Send stores
 * each response's final URL and body in Url and Html, so Post reads the page left by the previous
 * call and needs a Get first. Get and Post return the same Browser, so calls chain.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Reads the admin site's pages over HTTP and posts their form back as a browser does: every enabled
/// field with its value, view state included, and the button pressed.
/// </summary>
class Browser
{
	const string Site = "http://127.0.0.1:8080";
	public string Html;
	public Uri Url;

	public Browser Get(string path)
	{
		return Send(new Uri(Site + path), null);
	}

	/// <summary>Posts the form; each pair of arguments sets one field, a null value removes it.</summary>
	public Browser Post(params string[] nameValues)
	{
		var fields = new NameValueCollection();
		foreach (Match m in Regex.Matches(Html, "<input ([^>]*)>|<select ([^>]*)>(.*?)</select>", RegexOptions.Singleline))
		{
			var tag = m.Groups[1].Value + m.Groups[2].Value;
			var type = Attribute(tag, "type");
			var options = Regex.Matches(m.Groups[3].Value, "<option ([^>]*)>").Cast<Match>().Select(o => o.Groups[1].Value).ToList();
			// Fields a browser would not send are skipped; this also keeps options[0] below from
			// running on an empty select.
			if (tag.Contains("disabled=") || type == "submit" || (type == "checkbox" && !tag.Contains("checked=")) ||
				(m.Groups[2].Success && options.Count == 0))
			{
				continue;
			}
			// A select sends its selected option, or its first one if none is marked; a checked
			// checkbox sends "on".
			var value = m.Groups[2].Success
				? Attribute(options.FirstOrDefault(o => o.Contains("selected=")) ?? options[0], "value")
				: type == "checkbox" ? "on" : Attribute(tag, "value");
			fields[Attribute(tag, "name")] = value;
		}
		for (int i = 0; i < nameValues.Length; i += 2)
		{
			fields.Remove(nameValues[i]);
			if (nameValues[i + 1] != null)
			{
				fields[nameValues[i]] = nameValues[i + 1];
			}
		}
		var body = string.Join("&", fields.AllKeys.Select(k => k + "=" + Uri.EscapeDataString(fields[k])));
		// The action of the first form is resolved against Url, so a relative action posts back
		// beside the current page.
		return Send(new Uri(Url, WebUtility.HtmlDecode(Attribute(Regex.Match(Html, "<form ([^>]*)>").Groups[1].Value, "action"))), body);
	}

	static string Attribute(string tag, string name)
	{
		// The \b keeps "type" from matching "datatype". A missing attribute yields an empty
		// string.
		return WebUtility.HtmlDecode(Regex.Match(tag, "\\b" + name + "=\"([^\"]*)\"").Groups[1].Value);
	}

	Browser Send(Uri url, string body)
	{
		var request = (HttpWebRequest)WebRequest.Create(url);
		if (body != null)
		{
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			var bytes = Encoding.UTF8.GetBytes(body);
			request.GetRequestStream().Write(bytes, 0, bytes.Length);
		}
		using (var response = (HttpWebResponse)request.GetResponse())
		using (var reader = new StreamReader(response.GetResponseStream()))
		{
			// ResponseUri is the address after any redirect, which the next Post resolves against.
			Url = response.ResponseUri;
			Html = reader.ReadToEnd();
		}
		return this;
	}
}
