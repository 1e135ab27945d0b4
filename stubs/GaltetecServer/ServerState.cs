// Replacement (stand-in) for the tasks web API: its state in memory and the work each request and each /sync/ event does.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace GaltetecServer
{
	public class User
	{
		public string Id, Phone, Tz, Premium = "none";
		public JsonObject Profile, Location, TasksSort;
		public bool Sp;
		public double LastActivity;
		public List<JsonObject> Devices = new();
	}

	class Rel
	{
		// Other is a user id, or null while the phone has no account (then PendingId names the contact).
		public string Owner, Other, Phone, Request, Alias, PendingId;
		public double Time;
	}

	class TaskRec
	{
		public JsonObject Data;
		public HashSet<string> Hidden = new(), Archived = new();
		public Dictionary<string, JsonObject> Flags = new();
	}

	class Blob
	{
		public JsonObject File;
		public byte[] Data;
		public string Owner;
	}

	class Logged
	{
		public int Id;
		public string DeviceId, Type;
		public Dictionary<string, JsonObject> Views = new();
	}

	public class ServerState
	{
		public const long MaxFileSize = 104857600;
		static readonly string[] TaskTypes = { "createNewTaskEvent", "createGroupTask", "acceptTaskEvent", "modifyTaskEvent", "task_changed_description_time", "task_changed_description", "task_changed_time", "rejectTaskEvent", "completeTaskEvent", "incompleteTaskEvent", "deleteTaskEvent", "repeatTaskEvent", "resendTaskEvent" };

		readonly object _lock = new();
		readonly Dictionary<string, User> _users = new();
		readonly Dictionary<string, string> _tokens = new();
		readonly Dictionary<string, (string Phone, string Code)> _codes = new();
		readonly Dictionary<string, string> _lastCodes = new();
		readonly List<Rel> _rels = new();
		readonly Dictionary<string, Dictionary<string, JsonObject>> _groups = new();
		readonly Dictionary<string, TaskRec> _tasks = new();
		readonly Dictionary<string, Blob> _blobs = new();
		readonly Dictionary<string, byte[]> _avatars = new();
		readonly List<(string User, string TaskId, double Time)> _deleted = new();
		readonly List<Logged> _log = new();
		readonly HashSet<string> _seen = new();
		int _lastId;

		public static double Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		public static string Digits(string s) => new string((s ?? "").Where(char.IsDigit).ToArray());
		static string Hex(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

		static string S(JsonNode n)
		{
			if (n is not JsonValue v) return null;
			return v.TryGetValue<string>(out var s) ? s : v.ToJsonString();
		}

		static double D(JsonNode n)
		{
			if (n is JsonValue v && v.TryGetValue<double>(out var d)) return d;
			double.TryParse(S(n), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
			return d;
		}

		static bool True(JsonNode n) => n is JsonValue v && v.TryGetValue<bool>(out var b) && b;
		static JsonObject O(JsonNode n) => n?.DeepClone() as JsonObject;
		static IEnumerable<JsonObject> Items(JsonNode n) => (n as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();

		// ---- test-only calls (no HTTP endpoint reaches these) ----

		/// <summary>Gives the user with this phone a premium end date (Unix seconds); the only way to premium.</summary>
		public void SetPremium(string phone, double unixSeconds)
		{
			lock (_lock) { var u = ByPhone(phone); if (u != null) u.Premium = ((long)unixSeconds).ToString(CultureInfo.InvariantCulture); }
		}

		/// <summary>The last code issued for this phone, as printed to the output.</summary>
		public string LastCode(string phone) { lock (_lock) return _lastCodes.GetValueOrDefault(Digits(phone)); }

		public User FindUser(string phone) { lock (_lock) return ByPhone(phone); }

		// ---- sign-in ----

		public string NewNumber(string number, out bool isReg)
		{
			var phone = Digits(number);
			var id = Hex(12);
			var code = RandomNumberGenerator.GetInt32(10000, 100000).ToString();
			lock (_lock)
			{
				_codes[id] = (phone, code);
				_lastCodes[phone] = code;
				isReg = ByPhone(phone) == null;
			}
			Console.WriteLine($"code for +{phone}: {code}");
			return id;
		}

		/// <summary>Null for an unknown id or a wrong code; else the profile with a new token.</summary>
		public JsonObject Verify(string id, string code, string regName)
		{
			lock (_lock)
			{
				if (id == null || !_codes.TryGetValue(id, out var c) || c.Code != code) return null;
				_codes.Remove(id);
				var u = ByPhone(c.Phone) ?? CreateUser(c.Phone, regName);
				var token = Hex(16);
				_tokens[token] = u.Id;
				u.LastActivity = Now();
				return Profile(u, token);
			}
		}

		User CreateUser(string phone, string name)
		{
			var u = new User
			{
				Id = Hex(12), Phone = phone,
				Profile = new JsonObject { ["name"] = name ?? "", ["email"] = "", ["description"] = "", ["avatar"] = "", ["emailNotifications"] = true, ["soundNotifications"] = true, ["dailyLocalNotification"] = false, ["dailyLocalNotificationTime"] = "", ["tags"] = new JsonArray(), ["searchRadius"] = 0 },
				Location = new JsonObject { ["latitude"] = 0, ["longitude"] = 0, ["address"] = "" },
				TasksSort = new JsonObject { ["a_new"] = "time.begin", ["b_work"] = "time.begin", ["c_compl"] = "time.begin" },
			};
			_users[u.Id] = u;
			// Invitations sent to this phone before it had an account become real requests.
			foreach (var r in _rels.Where(r => r.Other == null && r.Phone == phone).ToList())
			{
				r.Other = u.Id;
				if (!_rels.Any(x => x.Owner == u.Id && x.Other == r.Owner))
					_rels.Add(new Rel { Owner = u.Id, Other = r.Owner, Request = "Incoming", Time = Now() });
			}
			return u;
		}

		public User ByToken(string token)
		{
			lock (_lock)
			{
				if (token == null || !_tokens.TryGetValue(token, out var id)) return null;
				var u = _users[id];
				u.LastActivity = Now();
				return u;
			}
		}

		User ByPhone(string phone)
		{
			var d = Digits(phone);
			return d.Length == 0 ? null : _users.Values.FirstOrDefault(u => u.Phone == d);
		}

		// ---- views ----

		public JsonObject Profile(User u, string token = "")
		{
			lock (_lock)
				return new JsonObject
				{
					["id"] = u.Id, ["phone"] = u.Phone, ["token"] = token, ["sp"] = u.Sp,
					["profile"] = O(u.Profile), ["location"] = O(u.Location), ["tasksSort"] = O(u.TasksSort),
					["filesSize"] = FilesSize(u), ["maxFileSize"] = MaxFileSize, ["premium_date_end"] = u.Premium,
					["db_version"] = "", ["lastEvent"] = _lastId,
				};
		}

		long FilesSize(User u) => _blobs.Values.Where(b => b.Owner == u.Id).Sum(b => (long)b.Data.Length);

		JsonObject ContactOf(Rel r)
		{
			var o = r.Other != null ? _users[r.Other] : null;
			return new JsonObject
			{
				["id"] = o?.Id ?? r.PendingId, ["request"] = r.Request, ["phone"] = o?.Phone ?? r.Phone,
				["activityTime"] = ((long)(o?.LastActivity ?? r.Time)).ToString(CultureInfo.InvariantCulture),
				["last_activity"] = o?.LastActivity ?? 0, ["isRegistered"] = o != null, ["profile"] = ProfileOf(r),
			};
		}

		/// <summary>The other side's profile as the owner sees it (the owner's own name for it first).</summary>
		JsonObject ProfileOf(Rel r)
		{
			var p = r.Other != null ? _users[r.Other].Profile : null;
			return new JsonObject
			{
				["name"] = string.IsNullOrEmpty(r.Alias) ? S(p?["name"]) ?? "" : r.Alias,
				["avatar"] = S(p?["avatar"]) ?? "", ["email"] = S(p?["email"]) ?? "", ["description"] = S(p?["description"]) ?? "",
			};
		}

		public JsonArray Contacts(User u) { lock (_lock) return new JsonArray(_rels.Where(r => r.Owner == u.Id).Select(r => (JsonNode)ContactOf(r)).ToArray()); }

		public double LastActivity(string userId) { lock (_lock) return _users.TryGetValue(userId ?? "", out var u) ? u.LastActivity : 0; }

		public void SetLastActivity(User u, string tz) { lock (_lock) { u.LastActivity = Now(); u.Tz = tz; } }

		public void SetTasksSort(User u, JsonNode items) { lock (_lock) if (items is JsonObject o) u.TasksSort = O(o); }

		public void AddDevice(User u, JsonObject device) { lock (_lock) { u.Devices.RemoveAll(d => S(d["device_id"]) == S(device["device_id"])); u.Devices.Add(device); } }

		static bool IsGroup(TaskRec t) => !string.IsNullOrEmpty(S(t.Data["friend_group_id"]));
		static string Sched(TaskRec t) => S(t.Data["scheduler"]);
		static IEnumerable<string> Members(TaskRec t) => Items(t.Data["users"]).Select(x => S(x["id"]));

		static bool IsExec(TaskRec t, string u) => IsGroup(t) ? Members(t).Contains(u) : S(t.Data["executor"]) == u;

		static bool Visible(TaskRec t, string u) => !t.Hidden.Contains(u) && (Sched(t) == u || IsExec(t, u));

		IEnumerable<string> Concerned(TaskRec t) => new[] { Sched(t), S(t.Data["executor"]) }.Concat(Members(t)).Where(x => x != null && _users.ContainsKey(x)).Distinct();

		JsonObject Flags(TaskRec t, string u)
		{
			if (!t.Flags.TryGetValue(u, out var f))
				t.Flags[u] = f = new JsonObject { ["eTask"] = false, ["sTask"] = false, ["eComment"] = false, ["sComment"] = false };
			return f;
		}

		/// <summary>
		/// The task as user u sees it: u's flags and archive marks, and for a group member executor = u, u's own status,
		/// and only the group comments and u's own direct ones.
		/// </summary>
		JsonObject View(TaskRec t, string u)
		{
			var v = O(t.Data);
			foreach (var k in new[] { "comments", "files", "users", "subclauses" })
				if (v[k] is not JsonArray) v[k] = new JsonArray();
			if (v["time"] is not JsonObject) v["time"] = new JsonObject { ["activityTime"] = 0, ["begin"] = 0, ["end"] = 0 };
			var member = Items(v["users"]).FirstOrDefault(x => S(x["id"]) == u);
			if (IsGroup(t) && u != Sched(t) && member != null)
			{
				v["executor"] = u;
				v["status"] = member["status"]?.DeepClone();
				var comments = (JsonArray)v["comments"];
				foreach (var c in Items(comments).Where(c => !True(c["group_comment"]) && S(c["userId"]) != u && S(c["recipient"]) != u).ToList())
					comments.Remove(c);
			}
			v["comments_count"] = ((JsonArray)v["comments"]).Count;
			v["notifications"] = O(Flags(t, u));
			var exec = S(v["executor"]);
			v["archive"] = new JsonObject { ["scheduler"] = t.Archived.Contains(Sched(t) ?? ""), ["executor"] = t.Archived.Contains(exec ?? "") };
			return v;
		}

		public List<JsonObject> TasksOf(User u)
		{
			lock (_lock)
				return _tasks.Values.Where(t => Visible(t, u.Id)).Select(t => View(t, u.Id)).ToList();
		}

		JsonArray Groups(User u) => new JsonArray((_groups.GetValueOrDefault(u.Id)?.Values ?? Enumerable.Empty<JsonObject>()).Select(g => (JsonNode)O(g)).ToArray());

		public JsonObject AllData(User u)
		{
			var tasks = TasksOf(u);
			lock (_lock)
				return new JsonObject
				{
					["tasks"] = new JsonArray(tasks.Where(t => string.IsNullOrEmpty(S(t["friend_group_id"]))).ToArray<JsonNode>()),
					["group_tasks"] = new JsonArray(tasks.Where(t => !string.IsNullOrEmpty(S(t["friend_group_id"]))).ToArray<JsonNode>()),
					["lastEventId"] = _lastId, ["users"] = Contacts(u), ["groups"] = Groups(u), ["initMe"] = Profile(u),
				};
		}

		/// <summary>Everything the user has (upserts are harmless), plus the tasks removed for the user since fromDate.</summary>
		public JsonObject GetData(User u, double fromDate)
		{
			var r = AllData(u);
			lock (_lock)
			{
				var size = FilesSize(u);
				var tasks = (JsonArray)r["tasks"];
				var groupTasks = (JsonArray)r["group_tasks"];
				r["tasksCount"] = tasks.Count;
				r["groupTasksCount"] = groupTasks.Count;
				r["usersCount"] = ((JsonArray)r["users"]).Count;
				r["commentCount"] = tasks.Sum(t => ((JsonArray)t["comments"]).Count);
				r["groupTasksCommentsCount"] = groupTasks.Sum(t => ((JsonArray)t["comments"]).Count);
				r["taskDelete"] = new JsonArray(_deleted.Where(d => d.User == u.Id && d.Time >= fromDate).Select(d => (JsonNode)d.TaskId).Distinct().ToArray());
				r["disk_space"] = new JsonObject { ["max_size"] = MaxFileSize, ["size"] = size };
			}
			return r;
		}

		public JsonObject Feed(User u, int count, int? before)
		{
			lock (_lock)
			{
				var mine = _log.Where(e => e.Type != "removeNotificationEvent" && e.Views.ContainsKey(u.Id) && (before == null || e.Id < before))
					.OrderByDescending(e => e.Id).ToList();
				var page = mine.Take(Math.Max(count, 0)).Select(e => (JsonNode)O(e.Views[u.Id])).ToArray();
				return new JsonObject { ["events"] = new JsonArray(page), ["remain"] = mine.Count - page.Length };
			}
		}

		// ---- avatars and files ----

		public string SaveAvatar(User u, byte[] data)
		{
			lock (_lock)
			{
				var path = $"/media/avatars/{u.Id}_{Hex(4)}.jpg";
				_avatars[path] = data;
				u.Profile["avatar"] = path;
				return path;
			}
		}

		public byte[] Avatar(string path) { lock (_lock) return _avatars.GetValueOrDefault(path); }

		/// <summary>Stores the upload; null when it would pass the user's quota.</summary>
		public JsonObject SaveFile(User u, JsonObject fileObj, byte[] data)
		{
			lock (_lock)
			{
				var id = S(fileObj?["id"]) ?? Hex(16);
				var used = FilesSize(u) - (_blobs.TryGetValue(id, out var old) && old.Owner == u.Id ? old.Data.Length : 0);
				if (used + data.Length > MaxFileSize) return null;
				var f = O(fileObj) ?? new JsonObject { ["id"] = id };
				f["size"] = data.Length;
				_blobs[id] = new Blob { File = f, Data = data, Owner = u.Id };
				return new JsonObject { ["status"] = "ok", ["size"] = data.Length, ["full_size"] = used + data.Length, ["max_size"] = MaxFileSize };
			}
		}

		public (JsonObject File, byte[] Data) File(string id) { lock (_lock) return _blobs.TryGetValue(id ?? "", out var b) ? (b.File, b.Data) : (null, null); }

		/// <summary>The stored file when u may see it: u uploaded it or can see its task.</summary>
		public JsonObject FileFor(User u, string id)
		{
			lock (_lock)
			{
				if (!_blobs.TryGetValue(id ?? "", out var b)) return null;
				var ok = b.Owner == u.Id || _tasks.Values.Any(t => Visible(t, u.Id) && (S(t.Data["id"]) == S(b.File["task_id"]) || Items(t.Data["files"]).Any(f => S(f["id"]) == id)));
				return ok ? b.File : null;
			}
		}

		// ---- events ----

		/// <summary>Applies the posted events in order, then returns the newer events for the user, leaving out the caller device's own.</summary>
		public JsonObject Sync(User caller, JsonObject body)
		{
			var device = S(body["deviceId"]);
			foreach (var pd in Items(body["events"]))
				Post(caller, pd, device);
			var after = (int)D(body["lastEventId"]);
			lock (_lock)
			{
				var events = _log.Where(e => e.Id > after && e.Views.ContainsKey(caller.Id) && (device == null || e.DeviceId != device))
					.Select(e => (JsonNode)O(e.Views[caller.Id])).ToArray();
				return new JsonObject { ["token"] = S(body["token"]), ["newEvents"] = new JsonArray(events), ["lastEventId"] = _lastId, ["premium_date_end"] = caller.Premium };
			}
		}

		/// <summary>One PostData {token, deviceId, event}. A bad event is logged and skipped.</summary>
		public void Post(User caller, JsonObject postData, string device = null)
		{
			try
			{
				var author = ByToken(S(postData["token"])) ?? caller;
				if (postData["event"] is JsonObject ev)
					lock (_lock) Apply(author, ev, S(postData["deviceId"]) ?? device);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("event skipped: " + e.Message);
			}
		}

		void Apply(User a, JsonObject ev, string device)
		{
			var uid = S(ev["eventUID"]);
			if (!string.IsNullOrEmpty(uid) && !_seen.Add(uid)) return;
			var type = S(ev["eventType"]);
			if (string.IsNullOrEmpty(type)) return;
			var data = ev["eventData"] as JsonObject ?? new JsonObject();
			var parts = (ev["eventParticipants"] as JsonArray ?? new JsonArray()).Select(S).Append(a.Id).Where(x => x != null && _users.ContainsKey(x)).Distinct().ToList();
			var views = new Dictionary<string, JsonObject>();
			var extra = new List<(string Type, Dictionary<string, JsonObject> Views)>();

			if (TaskTypes.Contains(type))
				ApplyTask(a, type, data, parts, views);
			else
				switch (type)
				{
					case "createNewCommentEvent":
					{
						var t = _tasks.GetValueOrDefault(S(data["taskId"]) ?? "");
						if (t == null) { Fan(views, parts, _ => O(data)); break; }
						var list = t.Data["comments"] as JsonArray ?? (JsonArray)(t.Data["comments"] = new JsonArray());
						if (!Items(list).Any(c => S(c["id"]) == S(data["id"]))) { var c = O(data); c.Remove("notifications"); list.Add(c); }
						t.Data["comments_count"] = list.Count;
						var rec = S(data["recipient"]);
						var to = parts.Append(Sched(t)).Concat(True(data["group_comment"]) ? Members(t) : new[] { string.IsNullOrEmpty(rec) ? S(t.Data["executor"]) : rec });
						foreach (var r in to.Where(r => r != null && r != a.Id && Visible(t, r)))
						{
							if (r == Sched(t)) Flags(t, r)["sComment"] = true;
							if (IsExec(t, r)) Flags(t, r)["eComment"] = true;
						}
						Fan(views, to.Where(r => r == a.Id || (r != null && Visible(t, r))), r => { var c = O(data); c["notifications"] = O(Flags(t, r)); return c; });
						break;
					}
					case "addNewFileEvent":
					case "deleteFileEvent":
					{
						var id = S(data["id"]);
						var t = _tasks.GetValueOrDefault(S(data["task_id"]) ?? "");
						if (t != null)
						{
							var list = t.Data["files"] as JsonArray ?? (JsonArray)(t.Data["files"] = new JsonArray());
							foreach (var f in Items(list).Where(f => S(f["id"]) == id).ToList()) list.Remove(f);
							if (type == "addNewFileEvent") list.Add(O(data));
						}
						if (type == "deleteFileEvent") _blobs.Remove(id ?? "");
						Fan(views, t == null ? parts : parts.Concat(Concerned(t)).Where(r => r == a.Id || Visible(t, r)), _ => O(data));
						break;
					}
					case "removeNotificationEvent":
					{
						if (_tasks.TryGetValue(S(data["id"]) ?? "", out var t))
						{
							var f = Flags(t, a.Id);
							var k = S(data["type"]) == "comment" ? "Comment" : "Task";
							f["e" + k] = false;
							f["s" + k] = false;
						}
						Fan(views, new[] { a.Id }, _ => O(data));
						break;
					}
					case "taskToArchiveEvent":
					case "taskFromArchiveEvent":
					{
						if (_tasks.TryGetValue(S(data["id"]) ?? "", out var t))
						{
							if (type == "taskToArchiveEvent") t.Archived.Add(a.Id);
							else t.Archived.Remove(a.Id);
						}
						Fan(views, new[] { a.Id }, _ => O(data));
						break;
					}
					case "createGroupEvent":
					case "modifyGroupEvent":
					case "deleteGroupEvent":
					{
						if (!_groups.TryGetValue(a.Id, out var gs)) _groups[a.Id] = gs = new();
						var id = S(data["id"]) ?? "";
						if (type == "deleteGroupEvent") gs.Remove(id);
						else
						{
							var g = O(data);
							if (g["users"] is not JsonArray) g["users"] = new JsonArray();
							// The group's time is that of the event that made or changed it.
							g["activityTime"] ??= ((long)(ev["eventCreated"] != null ? D(ev["eventCreated"]) : Now())).ToString(CultureInfo.InvariantCulture);
							gs[id] = g;
						}
						Fan(views, new[] { a.Id }, _ => O(gs.GetValueOrDefault(id) ?? data));
						break;
					}
					case "addUserToGroupTask":
					case "deleteUserFromGroupTask":
					{
						var member = S(data["executor"]);
						var t = _tasks.GetValueOrDefault(S(data["id"]) ?? "");
						if (t == null || member == null) { Fan(views, parts, _ => O(data)); break; }
						var users = t.Data["users"] as JsonArray ?? (JsonArray)(t.Data["users"] = new JsonArray());
						if (type == "addUserToGroupTask")
						{
							if (!Members(t).Contains(member))
								users.Add(new JsonObject { ["id"] = member, ["status"] = "new", ["activityTime"] = data["activityTime"]?.DeepClone() ?? JsonValue.Create(Now()) });
							t.Hidden.Remove(member);
							_deleted.RemoveAll(x => x.User == member && x.TaskId == S(t.Data["id"]));
							Flags(t, member)["eTask"] = true;
							if (member != a.Id && _users.ContainsKey(member))
								extra.Add(("createGroupTask", new() { [member] = View(t, member) }));
						}
						else
						{
							if (member != a.Id && _users.ContainsKey(member))
								extra.Add(("deleteTaskEvent", new() { [member] = View(t, member) }));
							foreach (var x in Items(users).Where(x => S(x["id"]) == member).ToList()) users.Remove(x);
							_deleted.Add((member, S(t.Data["id"]), Now()));
						}
						Fan(views, parts.Append(Sched(t)).Append(member), _ => O(data));
						break;
					}
					case "addContactEvent":
						AddContact(a, data, views);
						break;
					case "approveIncomingUserEvent":
					{
						var other = _users.GetValueOrDefault(S(data["userId"]) ?? "") ?? ByPhone(S(data["phone"]));
						if (other != null && other != a)
						{
							RelOf(a.Id, other.Id, "None").Request = "None";
							RelOf(other.Id, a.Id, "None").Request = "None";
							Fan(views, new[] { other.Id }, _ => { var d = O(data); d["sender"] = new JsonObject { ["id"] = a.Id, ["phone_number"] = a.Phone }; return d; });
						}
						Fan(views, new[] { a.Id }, _ => O(data));
						break;
					}
					case "removeUserFromFriendsEvent":
					{
						var phone = Digits(S(data["phone_number"]));
						var rel = _rels.FirstOrDefault(r => r.Owner == a.Id && (r.Other != null ? r.Other == S(data["userId"]) || _users[r.Other].Phone == phone : r.Phone == phone));
						var other = rel?.Other != null ? _users[rel.Other] : null;
						if (rel != null) _rels.Remove(rel);
						if (other != null)
						{
							var back = _rels.FirstOrDefault(r => r.Owner == other.Id && r.Other == a.Id);
							var title = back != null ? S(ProfileOf(back)["name"]) : S(a.Profile["name"]);
							if (back != null) _rels.Remove(back);
							Fan(views, new[] { other.Id }, _ => new JsonObject { ["sender"] = new JsonObject { ["id"] = a.Id, ["phone_number"] = a.Phone }, ["userId"] = a.Id, ["title"] = title, ["phone_number"] = a.Phone });
						}
						Fan(views, new[] { a.Id }, _ => { var d = O(data); d["userId"] = other?.Id ?? rel?.PendingId; return d; });
						break;
					}
					case "editContactName":
					{
						var id = S(data["userId"]);
						var rel = _rels.FirstOrDefault(r => r.Owner == a.Id && (r.Other ?? r.PendingId) == id);
						if (rel != null) rel.Alias = S(data["name"]);
						Fan(views, new[] { a.Id }, _ => { var d = O(data); d["token"] = ""; return d; });
						break;
					}
					case "editProfileEvent":
					{
						if (data["profile"] is JsonObject p) a.Profile = O(p);
						if (data["location"] is JsonObject l) a.Location = O(l);
						if (data["tasksSort"] is JsonObject s) a.TasksSort = O(s);
						if (data["sp"] is JsonValue sp && sp.TryGetValue<bool>(out var b)) a.Sp = b;
						var others = parts.Concat(_rels.Where(r => r.Owner == a.Id && r.Other != null).Select(r => r.Other)).Where(r => r != a.Id);
						Fan(views, others, r =>
						{
							var back = _rels.FirstOrDefault(x => x.Owner == r && x.Other == a.Id);
							return new JsonObject { ["profile"] = ProfileOf(back ?? new Rel { Other = a.Id }), ["id"] = a.Id, ["phone"] = a.Phone };
						});
						Fan(views, new[] { a.Id }, _ => { var d = Profile(a); d["token"] = ""; return d; });
						break;
					}
					default:
						Fan(views, parts, _ => O(data));
						break;
				}

			Emit(a, ev, type, device, views);
			foreach (var (t, v) in extra)
				Emit(a, new JsonObject { ["eventCreated"] = Now(), ["eventUID"] = Hex(16), ["eventParticipants"] = new JsonArray(v.Keys.Select(k => (JsonNode)k).ToArray()) }, t, device, v);
		}

		void ApplyTask(User a, string type, JsonObject data, List<string> parts, Dictionary<string, JsonObject> views)
		{
			var id = S(data["id"]) ?? "";
			var t = _tasks.GetValueOrDefault(id);
			if (type == "deleteTaskEvent")
			{
				t ??= new TaskRec { Data = O(data) };
				// The scheduler's delete removes the task for all who see it; anyone else's hides it for that user alone.
				var gone = a.Id == Sched(t) ? parts.Concat(Concerned(t)).Where(r => r == a.Id || Visible(t, r)).Distinct().ToList() : new List<string> { a.Id };
				Fan(views, gone, r => View(t, r));
				if (a.Id == Sched(t)) _tasks.Remove(id);
				else t.Hidden.Add(a.Id);
				foreach (var r in gone) _deleted.Add((r, id, Now()));
				return;
			}
			if (t == null || type is "createNewTaskEvent" or "createGroupTask")
			{
				var d = O(data);
				d.Remove("notifications");
				d.Remove("archive");
				_tasks[id] = t = new TaskRec { Data = d };
				_deleted.RemoveAll(x => x.TaskId == id && Visible(t, x.User));
			}
			else
			{
				var byScheduler = a.Id == Sched(t);
				if (!IsGroup(t) || byScheduler) Merge(t.Data, data);
				if (type != "modifyTaskEvent")
				{
					if (IsGroup(t) && !byScheduler)
					{
						foreach (var x in Items(t.Data["users"]).Where(x => S(x["id"]) == a.Id))
						{
							x["status"] = data["status"]?.DeepClone();
							x["activityTime"] = data["time"]?["activityTime"]?.DeepClone() ?? JsonValue.Create(Now());
						}
					}
					else t.Data["status"] = data["status"]?.DeepClone();
				}
				if (type == "rejectTaskEvent" && !byScheduler) t.Hidden.Add(a.Id);
				if (type is "repeatTaskEvent" or "resendTaskEvent") { t.Archived.Clear(); t.Hidden.Clear(); }
			}
			var recipients = parts.Concat(Concerned(t)).Where(r => r == a.Id || Visible(t, r)).Distinct().ToList();
			foreach (var r in recipients.Where(r => r != a.Id))
			{
				if (IsExec(t, r)) Flags(t, r)["eTask"] = true;
				if (r == Sched(t)) Flags(t, r)["sTask"] = true;
			}
			Fan(views, recipients, r => View(t, r));
		}

		/// <summary>Takes the editable fields of a task as sent; comments and files are joined by id, never dropped.</summary>
		static void Merge(JsonObject task, JsonObject sent)
		{
			foreach (var k in new[] { "title", "description", "time", "recurrence", "ext_data", "subclauses" })
				if (sent.ContainsKey(k)) task[k] = sent[k]?.DeepClone();
			foreach (var k in new[] { "comments", "files" })
			{
				var list = task[k] as JsonArray ?? (JsonArray)(task[k] = new JsonArray());
				foreach (var x in Items(sent[k]).Where(x => !Items(list).Any(y => S(y["id"]) == S(x["id"]))))
				{
					var c = O(x);
					c.Remove("notifications");
					list.Add(c);
				}
			}
			if (!string.IsNullOrEmpty(S(task["friend_group_id"])) || sent["executor"] == null) return;
			task["executor"] = sent["executor"].DeepClone();
		}

		void AddContact(User a, JsonObject data, Dictionary<string, JsonObject> views)
		{
			var phone = Digits(S(data["phone"]));
			var title = S(data["title"]);
			var target = ByPhone(phone);
			if (target == a || phone.Length == 0) return;
			Rel mine;
			if (target == null)
			{
				mine = _rels.FirstOrDefault(r => r.Owner == a.Id && r.Other == null && r.Phone == phone);
				if (mine == null) _rels.Add(mine = new Rel { Owner = a.Id, Phone = phone, Request = "Outgoing", Alias = title, PendingId = Hex(12), Time = Now() });
			}
			else
			{
				var back = _rels.FirstOrDefault(r => r.Owner == target.Id && r.Other == a.Id);
				// Both asked each other: they are contacts now.
				var both = back?.Request == "Outgoing" || back?.Request == "None";
				mine = RelOf(a.Id, target.Id, "Outgoing");
				mine.Request = both ? "None" : "Outgoing";
				if (!string.IsNullOrEmpty(title)) mine.Alias = title;
				back ??= RelOf(target.Id, a.Id, "Incoming");
				back.Request = both ? "None" : "Incoming";
				Fan(views, new[] { target.Id }, _ => new JsonObject { ["requestFrom"] = ContactOf(back), ["title"] = S(a.Profile["name"]), ["phone"] = a.Phone });
			}
			Fan(views, new[] { a.Id }, _ => new JsonObject { ["requestFrom"] = ContactOf(mine), ["title"] = title, ["phone"] = phone });
		}

		Rel RelOf(string owner, string other, string request)
		{
			var r = _rels.FirstOrDefault(x => x.Owner == owner && x.Other == other);
			if (r == null) _rels.Add(r = new Rel { Owner = owner, Other = other, Request = request, Phone = _users[other].Phone, Time = Now() });
			return r;
		}

		void Fan(Dictionary<string, JsonObject> views, IEnumerable<string> to, Func<string, JsonObject> view)
		{
			foreach (var r in to.Where(r => r != null && _users.ContainsKey(r)).Distinct())
				views[r] = view(r);
		}

		void Emit(User a, JsonObject ev, string type, string device, Dictionary<string, JsonObject> views)
		{
			var e = new Logged { Id = ++_lastId, DeviceId = device, Type = type };
			foreach (var (r, data) in views)
				e.Views[r] = new JsonObject
				{
					["eventId"] = e.Id, ["eventCreated"] = ev["eventCreated"]?.DeepClone() ?? JsonValue.Create(Now()), ["eventType"] = type, ["eventAuthor"] = a.Id,
					["eventUID"] = S(ev["eventUID"]), ["eventParticipants"] = ev["eventParticipants"]?.DeepClone() ?? new JsonArray(), ["eventData"] = data,
				};
			_log.Add(e);
		}
	}
}
