// Replacement (stand-in) for the tasks web API: the web server and its endpoints under /api.
using System.Globalization;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace GaltetecServer
{
	/// <summary>A started server: its address and its state; dispose to stop it.</summary>
	public sealed class ServerApp : IDisposable
	{
		public const string DefaultUrl = "http://127.0.0.1:5080";

		public WebApplication App { get; private set; }
		public ServerState State { get; private set; }
		/// <summary>The bound address, e.g. http://127.0.0.1:5080 (the client's ApiUrl is this + "/api").</summary>
		public string Url { get; private set; }
		public string ApiUrl => Url + "/api";

		/// <summary>Starts on the url (port 0 picks a free port) and returns once it listens.</summary>
		public static ServerApp Start(string url = "http://127.0.0.1:0")
		{
			var app = Build(new[] { "--urls", url });
			app.StartAsync().GetAwaiter().GetResult();
			var bound = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
			return new ServerApp { App = app, State = app.Services.GetRequiredService<ServerState>(), Url = bound.TrimEnd('/') };
		}

		public void Dispose()
		{
			App.StopAsync().GetAwaiter().GetResult();
			((IDisposable)App).Dispose();
		}

		public static WebApplication Build(string[] args, ServerState state = null)
		{
			var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args ?? Array.Empty<string>() });
			if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls(DefaultUrl);
			builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = 200_000_000);
			builder.Logging.SetMinimumLevel(LogLevel.Warning);
			builder.Services.AddSingleton(state ?? new ServerState());
			var app = builder.Build();
			Map(app, app.Services.GetRequiredService<ServerState>());
			return app;
		}

		static IResult Json(JsonNode n) => Results.Text(n.ToJsonString(), "application/json");
		static IResult Ok(JsonNode result) => Json(new JsonObject { ["status"] = "ok", ["result"] = result });
		static IResult Ok() => Json(new JsonObject { ["status"] = "ok" });
		static IResult Denied => Results.StatusCode(401);
		static string Q(HttpContext c, string key) => c.Request.Query[key].FirstOrDefault();

		static async Task<JsonObject> Body(HttpContext c)
		{
			try { return await JsonNode.ParseAsync(c.Request.Body) as JsonObject ?? new JsonObject(); }
			catch (Exception) { return new JsonObject(); }
		}

		static void Map(WebApplication app, ServerState s)
		{
			var api = app.MapGroup("/api");

			api.MapPost("/new_number/", async (HttpContext c) =>
			{
				var body = await Body(c);
				var number = body["number"]?.ToString();
				if (ServerState.Digits(number).Length < 5)
					return Json(new JsonObject { ["status"] = "Wrong phone number", ["result"] = null });
				var id = s.NewNumber(number, out var isReg);
				return Json(new JsonObject { ["status"] = "ok", ["result"] = new JsonObject { ["_id"] = id, ["isReg"] = isReg } });
			});
			api.MapGet("/verify/", (HttpContext c) =>
			{
				var profile = s.Verify(Q(c, "_id"), Q(c, "code"), Q(c, "regName"));
				return profile == null ? Denied : Ok(profile);
			});

			// Token-checked GETs.
			void Get(string path, Func<HttpContext, User, IResult> handler) =>
				api.MapGet(path, (HttpContext c) => s.ByToken(Q(c, "token")) is User u ? handler(c, u) : Denied);

			Get("/initMe/", (c, u) => Ok(s.Profile(u, Q(c, "token"))));
			Get("/initAllData/", (c, u) => Ok(s.AllData(u)));
			Get("/getData/", (c, u) =>
			{
				double.TryParse((Q(c, "fromDate") ?? "0").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var from);
				return Ok(s.GetData(u, from));
			});
			Get("/getFeedEvents/", (c, u) =>
			{
				int.TryParse(Q(c, "count"), out var count);
				int? before = int.TryParse(Q(c, "event_id"), out var b) ? b : null;
				return Ok(s.Feed(u, count, before));
			});
			Get("/add_device_token/", (c, u) =>
			{
				var device = new JsonObject();
				foreach (var k in new[] { "device", "device_type", "device_id", "lang", "version" })
					device[k] = Q(c, k);
				s.AddDevice(u, device);
				return Ok();
			});

			api.MapPost("/sync/", async (HttpContext c) =>
			{
				var body = await Body(c);
				var u = s.ByToken(body["token"]?.ToString());
				return u == null ? Denied : Ok(s.Sync(u, body));
			});
			api.MapPost("/newEvent/", async (HttpContext c) =>
			{
				var body = await Body(c);
				var u = s.ByToken(body["token"]?.ToString());
				if (u == null) return Denied;
				s.Post(u, body);
				return Ok();
			});
			// The client labels this JSON body as a form; it is read as JSON all the same.
			api.MapPost("/postAvatar/", async (HttpContext c) =>
			{
				var body = await Body(c);
				var u = s.ByToken(body["token"]?.ToString());
				if (u == null) return Denied;
				byte[] data;
				try { data = Convert.FromBase64String(body["base64"]?.ToString() ?? ""); }
				catch (FormatException) { return Json(new JsonObject { ["status"] = "error" }); }
				return Json(new JsonObject { ["status"] = "ok", ["avatar"] = s.SaveAvatar(u, data) });
			});
			api.MapPost("/last_activity/{token}/", async (HttpContext c, string token) =>
			{
				var u = s.ByToken(token);
				if (u == null) return Denied;
				s.SetLastActivity(u, (await Body(c))["type"]?.ToString());
				return Ok();
			});
			api.MapGet("/last_activity/{userId}/", (string userId) => Json(new JsonObject { ["last_activity"] = s.LastActivity(userId) }));
			api.MapGet("/view_file/{token}/{fileId}/", (HttpContext c, string token, string fileId) =>
			{
				var u = s.ByToken(token);
				var f = u == null ? null : s.FileFor(u, fileId);
				if (f == null) return Json(new JsonObject { ["status"] = "error" });
				var href = $"{c.Request.Scheme}://{c.Request.Host}/api/media/files/{fileId}/{Uri.EscapeDataString(f["name"]?.ToString() ?? "file")}";
				return Ok(new JsonObject { ["href"] = href, ["time"] = (int)ServerState.Now() });
			});
			api.MapPost("/editTasksSort/", async (HttpContext c) =>
			{
				var body = await Body(c);
				var u = s.ByToken(body["token"]?.ToString());
				if (u == null) return Denied;
				s.SetTasksSort(u, body["items"]);
				return Ok();
			});
			api.MapPost("/postFileA/", async (HttpContext c) =>
			{
				if (!c.Request.HasFormContentType) return Results.BadRequest();
				var form = await c.Request.ReadFormAsync();
				var u = s.ByToken(form["token"].FirstOrDefault());
				if (u == null) return Denied;
				JsonObject fileObj;
				try { fileObj = JsonNode.Parse(form["fileObj"].FirstOrDefault() ?? "{}") as JsonObject; }
				catch (Exception) { fileObj = null; }
				var file = form.Files["fileData"];
				if (file == null) return Json(new JsonObject { ["status"] = "error" });
				using var ms = new MemoryStream();
				await file.CopyToAsync(ms);
				fileObj ??= new JsonObject();
				fileObj["name"] ??= file.FileName;
				return Json(s.SaveFile(u, fileObj, ms.ToArray()) ?? new JsonObject { ["status"] = "error", ["max_size"] = ServerState.MaxFileSize });
			});
			api.MapPost("/crash/", async (HttpContext c) =>
			{
				Console.Error.WriteLine("crash report: " + (await Body(c)).ToJsonString());
				return Ok();
			});

			// Files and avatars, under the client's ApiUrl.
			api.MapGet("/media/files/{id}/{name}", (string id, string name) =>
			{
				var (f, data) = s.File(id);
				return data == null ? Results.NotFound() : Results.File(data, "application/octet-stream", f["name"]?.ToString() ?? name);
			});
			api.MapGet("/media/avatars/{name}", (string name) =>
				s.Avatar("/media/avatars/" + name) is byte[] data ? Results.File(data, "image/jpeg") : Results.NotFound());
		}
	}
}
