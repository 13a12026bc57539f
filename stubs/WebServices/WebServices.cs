// Stand-in for the game's web services, as one small local program: Google Cloud text-to-speech (its voice list and
// synthesize), the word lists and app overrides the game downloads (files under web/), the game-metrics store (one
// file per key under a folder named at start), Twitch's users check (accounts by token in twitch-users.txt) and the
// chat bot's token files (access.txt, bot-access-token.txt: the first account's token). Written from the game's
// requests and responses.
// It listens on this machine only and prints the UNITY_WEB_HOST_OVERRIDES value that points the game's hosts at it.
// Usage: WebServices [metrics folder (default: game-metrics in the temp folder)] [port (default: a free one)]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

public sealed class WebServices : IDisposable
{
    /// <summary>The hosts the game calls that this serves.</summary>
    public static readonly string[] Hosts =
        { "texttospeech.googleapis.com", "game-client.example", "games.example", "metrics-api.example", "api.twitch.tv", "tokens.example", "twitch-tokens.example" };

    /// <summary>Speech lasts this long per character of the text, as the RT-Voice stand-in speaks.</summary>
    public const double SecondsPerCharacter = 0.06;

    /// <summary>The languages it speaks, each with a female and a male voice.</summary>
    public static readonly string[] Languages = { "en-US", "en-GB", "fr-FR", "de-DE", "es-ES" };

    static readonly (string name, string language, string gender)[] Voices =
        Languages.SelectMany(l => new[] { (l + "-Local-A", l, "FEMALE"), (l + "-Local-B", l, "MALE") }).ToArray();

    readonly HttpListener _listener = new HttpListener();
    readonly string _files = AppContext.BaseDirectory;

    public string BaseUrl { get; }
    public string MetricsFolder { get; }
    /// <summary>The UNITY_WEB_HOST_OVERRIDES value: each served host mapped to this.</summary>
    public string HostOverrides => string.Join(";", Hosts.Select(h => h + "=" + BaseUrl));
    /// <summary>Told each request and its answer's status (the program prints them).</summary>
    public Action<string> Served;

    public WebServices(string metricsFolder, int port = 0)
    {
        MetricsFolder = Path.GetFullPath(metricsFolder);
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        BaseUrl = "http://127.0.0.1:" + port;
        _listener.Prefixes.Add(BaseUrl + "/");
        _listener.Start();
        Task.Run(Listen);
    }

    public static void Main(string[] args)
    {
        using var services = new WebServices(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "game-metrics"), args.Length > 1 ? int.Parse(args[1]) : 0);
        Console.WriteLine("UNITY_WEB_HOST_OVERRIDES='" + services.HostOverrides + "'");
        Console.WriteLine("Metrics go to " + services.MetricsFolder + ". Ctrl-C ends.");
        services.Served = Console.WriteLine;
        var end = new ManualResetEventSlim();
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; end.Set(); };
        end.Wait();
    }

    public void Dispose() => _listener.Close();

    async Task Listen()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Serve(context));
        }
    }

    void Serve(HttpListenerContext context)
    {
        var request = context.Request;
        int status;
        string body, type = "application/json";
        try
        {
            string text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            (status, body) = (request.HttpMethod, request.Url.AbsolutePath) switch
            {
                ("GET", "/v1/voices") => (200, new JsonObject { ["voices"] = new JsonArray(Voices.Select(v => (JsonNode)new JsonObject
                    { ["languageCodes"] = new JsonArray(v.language), ["name"] = v.name, ["ssmlGender"] = v.gender }).ToArray()) }.ToJsonString()),
                ("POST", "/v1/text:synthesize") => Synthesize(JsonNode.Parse(text)),
                ("POST", "/default/store-game-metrics") => StoreMetrics(JsonNode.Parse(text)),
                ("GET", "/helix/users/" or "/helix/users") => TwitchUser(request.Headers["Authorization"]),
                ("GET", "/access.txt" or "/bot-access-token.txt") => (200, TwitchAccounts().First()[0]),
                ("GET", _) => ServeFile(request.Url.AbsolutePath),
                _ => (405, Error(405, "Method not allowed", "")),
            };
            if (!body.StartsWith("{")) type = "text/plain";
        }
        catch (Exception e) when (e is System.Text.Json.JsonException || e is InvalidOperationException || e is FormatException)
        {
            (status, body) = (400, Error(400, e.Message, "INVALID_ARGUMENT"));
        }
        catch (Exception e)
        {
            (status, body) = (500, Error(500, e.Message, "INTERNAL"));
        }
        Served?.Invoke(request.HttpMethod + " " + request.Url.PathAndQuery + " " + status);
        var bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = type + "; charset=utf-8";
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    static string Error(int code, string message, string status) =>
        new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message, ["status"] = status } }.ToJsonString();

    /// <summary>A file under web/ at the request's path; 404 if there is none.</summary>
    (int, string) ServeFile(string path)
    {
        string root = Path.Combine(_files, "web") + Path.DirectorySeparatorChar;
        string file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(path).TrimStart('/')));
        return file.StartsWith(root) && File.Exists(file) ? (200, File.ReadAllText(file)) : (404, Error(404, "Not found: " + path, "NOT_FOUND"));
    }

    /// <summary>Speech as a PCM16 mono WAV at the requested rate (the voice's own, 24000, if none), one tone a letter and
    /// a pause for anything else, each SecondsPerCharacter long; a female voice higher. A voice it hasn't, an encoding
    /// other than LINEAR16 or an empty text is refused (400).</summary>
    (int, string) Synthesize(JsonNode request)
    {
        string text = (string)request["input"]?["text"], language = (string)request["voice"]?["languageCode"], name = (string)request["voice"]?["name"];
        string gender = (string)request["voice"]?["ssmlGender"] ?? "SSML_VOICE_GENDER_UNSPECIFIED";
        var config = request["audioConfig"];
        int rate = (int?)config?["sampleRateHertz"] ?? 0;
        if (rate == 0) rate = 24000;
        var voices = Voices.Where(v => v.language == language && (name == null || v.name == name)).ToList();
        var voice = voices.FirstOrDefault(v => v.gender == gender);
        if (voice.name == null) voice = voices.FirstOrDefault();
        string refused = string.IsNullOrWhiteSpace(text) ? "input.text is empty"
            : voice.name == null ? "No voice " + (name ?? gender) + " for language " + language
            : (string)config?["audioEncoding"] != "LINEAR16" ? "Only LINEAR16 audio is made here."
            : rate < 8000 || rate > 48000 ? "sampleRateHertz " + rate + " is out of range." : null;
        if (refused != null) return (400, Error(400, refused, "INVALID_ARGUMENT"));

        double gain = Math.Pow(10, ((double?)config["volumeGainDb"] ?? 0) / 20);
        int perChar = (int)(rate * SecondsPerCharacter);
        var wav = new MemoryStream();
        var w = new BinaryWriter(wav);
        int dataBytes = perChar * text.Length * 2;
        w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + dataBytes); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
        w.Write(Encoding.ASCII.GetBytes("data")); w.Write(dataBytes);
        double pitch = voice.gender == "FEMALE" ? 220 : 110;
        foreach (char c in text)
        {
            double hz = pitch * (1 + char.ToLowerInvariant(c) % 12 / 12.0);
            for (int i = 0; i < perChar; i++)
                w.Write(char.IsLetterOrDigit(c) ? (short)(8000 * gain * Math.Sin(Math.PI * i / perChar) * Math.Sin(2 * Math.PI * hz * i / rate)) : (short)0);
        }
        w.Flush();
        return (200, new JsonObject { ["audioContent"] = Convert.ToBase64String(wav.ToArray()) }.ToJsonString());
    }

    /// <summary>Stores the request's data under the metrics folder as the file its key names (a path below it).</summary>
    (int, string) StoreMetrics(JsonNode request)
    {
        string key = (string)request["key"], file = Path.GetFullPath(Path.Combine(MetricsFolder, key ?? ""));
        if (string.IsNullOrWhiteSpace(key) || request["data"] == null || !file.StartsWith(MetricsFolder + Path.DirectorySeparatorChar))
            return (400, Error(400, "A key below the metrics folder and data are needed", "INVALID_ARGUMENT"));
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, request["data"].ToJsonString());
        return (200, "{}");
    }

    /// <summary>The accounts of twitch-users.txt: token, id, display name.</summary>
    IEnumerable<string[]> TwitchAccounts() =>
        File.ReadLines(Path.Combine(_files, "twitch-users.txt")).Where(l => l.Trim() != "" && !l.StartsWith("#")).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries));

    /// <summary>The user whose token the "Bearer" Authorization carries; 401 for a missing or unknown token.</summary>
    (int, string) TwitchUser(string authorization)
    {
        string token = authorization != null && authorization.StartsWith("Bearer ") ? authorization.Substring(7).Trim() : null;
        var account = TwitchAccounts().FirstOrDefault(a => a[0] == token);
        if (account == null) return (401, new JsonObject { ["error"] = "Unauthorized", ["status"] = 401, ["message"] = "Invalid OAuth token" }.ToJsonString());
        return (200, new JsonObject { ["data"] = new JsonArray(new JsonObject { ["id"] = account[1], ["display_name"] = account[2] }) }.ToJsonString());
    }
}
