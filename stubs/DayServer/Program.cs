// Stand-in for the game's daily-challenge web server, which cannot be had here. Listens on
// 127.0.0.1 only; a form POST with getDay=1 answers "dayID=N;dayStart=S;dayEnd=E;version=V;"
// from the clock (days of --day-length seconds counted from the Unix epoch), and one with
// setScore=1 also records the posted fields in memory and logs them. Anything else gets 400.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

static class Program {
	static int Main( string[] args ) {
		int port = 0;
		string version = null;
		long dayLength = 86400;
		for ( int i = 0; i + 1 < args.Length; i += 2 ) {
			if ( args[i] == "--port" ) port = int.Parse( args[i + 1] );
			else if ( args[i] == "--version" ) version = args[i + 1];
			else if ( args[i] == "--day-length" ) dayLength = long.Parse( args[i + 1] );
		}
		if ( port <= 0 || version == null || dayLength <= 0 ) {
			Console.Error.WriteLine( "usage: DayServer --port P --version V [--day-length SECONDS]" );
			return 2;
		}

		var scores = new List<List<KeyValuePair<string, string>>>();
		string prefix = "http://127.0.0.1:" + port + "/";
		var listener = new HttpListener();
		listener.Prefixes.Add( prefix );
		listener.Start();
		Console.WriteLine( "DayServer listening on " + prefix + " version " + version + " day length " + dayLength );
		Console.Out.Flush();

		while ( true ) {
			HttpListenerContext ctx = listener.GetContext();
			string reply = null;
			if ( ctx.Request.HttpMethod == "POST" ) {
				string body;
				using ( var reader = new StreamReader( ctx.Request.InputStream, Encoding.UTF8 ) )
					body = reader.ReadToEnd();
				var fields = ParseForm( body );
				if ( Get( fields, "setScore" ) == "1" ) {
					scores.Add( fields );
					var line = new StringBuilder( "setScore:" );
					foreach ( var f in fields ) {
						if ( f.Key != "setScore" ) line.Append( ' ' ).Append( f.Key ).Append( '=' ).Append( f.Value );
					}
					Console.WriteLine( line.ToString() );
					Console.Out.Flush();
					reply = DayLine( version, dayLength );
				} else if ( Get( fields, "getDay" ) == "1" ) {
					reply = DayLine( version, dayLength );
				}
			}
			byte[] bytes = Encoding.UTF8.GetBytes( reply ?? "" );
			ctx.Response.StatusCode = reply == null ? 400 : 200;
			ctx.Response.ContentType = "text/plain; charset=utf-8";
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write( bytes, 0, bytes.Length );
			ctx.Response.Close();
		}
	}

	static string DayLine( string version, long dayLength ) {
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		long day = Math.Max( 1, now / dayLength );
		long start = day * dayLength;
		return "dayID=" + day + ";dayStart=" + start + ";dayEnd=" + ( start + dayLength ) + ";version=" + version + ";";
	}

	static List<KeyValuePair<string, string>> ParseForm( string body ) {
		var fields = new List<KeyValuePair<string, string>>();
		foreach ( string pair in body.Split( '&' ) ) {
			if ( pair.Length == 0 ) continue;
			int eq = pair.IndexOf( '=' );
			string key = eq < 0 ? pair : pair.Substring( 0, eq );
			string value = eq < 0 ? "" : pair.Substring( eq + 1 );
			fields.Add( new KeyValuePair<string, string>( WebUtility.UrlDecode( key ), WebUtility.UrlDecode( value ) ) );
		}
		return fields;
	}

	static string Get( List<KeyValuePair<string, string>> fields, string key ) {
		foreach ( var f in fields ) {
			if ( f.Key == key ) return f.Value;
		}
		return null;
	}
}
