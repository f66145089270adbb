// Stand-in for the platform service (Steamworks): a local client. It reads the app's stats,
// achievements and pre-made leaderboards from ProjectSettings/SteamApp.json, keeps the user's
// stats, achievements and board entries in a JSON file (STEAM_STANDIN_FILE overrides the path), and
// queues every callback and call result until the next SteamAPI.RunCallbacks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Steamworks {
	public static class SteamAPI {
		/// <summary>Set by a test to make Init fail as if the service were not running.</summary>
		public static bool simulateNotRunning;
		static List<Action> s_queue = new List<Action>();
		static ulong s_lastCall;

		/// <summary>Loads the app data and the user's file; queued deliveries are dropped.</summary>
		public static bool Init() {
			s_queue.Clear();
			return !simulateNotRunning && Store.Load();
		}
		/// <summary>Delivers, in order, what was queued before this call; anything queued meanwhile waits.</summary>
		public static void RunCallbacks() {
			List<Action> due = s_queue;
			s_queue = new List<Action>();
			foreach (Action a in due) try { a(); } catch (Exception e) { UnityEngine.Debug.LogException(e); }
		}
		/// <summary>Opens or closes the overlay, for the host or a test: queues GameOverlayActivated_t.</summary>
		public static void SetOverlay(bool active) { Post(new GameOverlayActivated_t { m_bActive = (byte)(active ? 1 : 0) }); }

		/// <summary>A handler on a destroyed engine object is no longer called.</summary>
		internal static bool Alive(Delegate d) { return !(d.Target is UnityEngine.Object o) || o; }
		internal static void Post<T>(T data) { s_queue.Add(() => Callback<T>.Dispatch(data)); }
		internal static SteamAPICall_t Call<T>(T data) {
			ulong call = ++s_lastCall;
			s_queue.Add(() => CallResult<T>.Deliver(call, data));
			return new SteamAPICall_t(call);
		}
	}

	public static class SteamUser {
		public static CSteamID GetSteamID() { return new CSteamID(Store.LocalUser); }
	}

	public static class SteamFriends {
		public static string GetPersonaName() { return Environment.UserName; }
		/// <summary>The local user's persona name, the name stored with a board entry, or "PLAYER" + id.</summary>
		public static string GetFriendPersonaName(CSteamID id) {
			if ((ulong)id == Store.LocalUser) return GetPersonaName();
			return Store.s_user.leaderboards.SelectMany(b => b.entries).Where(e => e.user == (ulong)id && !string.IsNullOrEmpty(e.name))
				.OrderBy(e => e.order).Select(e => e.name).LastOrDefault() ?? "PLAYER" + (ulong)id;
		}
		/// <summary>Everything is local, so there is never anything to fetch.</summary>
		public static bool RequestUserInformation(CSteamID id, bool requireNameOnly) { return false; }
	}

	public static class SteamUserStats {
		public static bool RequestCurrentStats() {
			SteamAPI.Post(new UserStatsReceived_t { m_nGameID = Store.s_app.appId, m_eResult = EResult.k_EResultOK, m_steamIDUser = SteamUser.GetSteamID() });
			return true;
		}
		public static bool GetStat(string name, out int data) { data = 0; return name != null && Store.s_stats.TryGetValue(name, out data); }
		public static bool SetStat(string name, int data) {
			if (name == null || !Store.s_stats.ContainsKey(name)) return false;
			Store.s_stats[name] = data;
			return true;
		}
		public static bool ResetAllStats(bool bAchievementsToo) {
			foreach (KeyValuePair<string, int> kv in Store.s_app.stats) Store.s_stats[kv.Key] = kv.Value;
			if (bAchievementsToo) Store.s_achieved.Clear();
			return true;
		}
		/// <summary>Commits stats and achievements to the file; reports each achievement unlocked since the last store.</summary>
		public static bool StoreStats() {
			List<string> unlocked = Store.s_achieved.Except(Store.s_user.achievements).ToList();
			Store.s_user.stats = new Dictionary<string, int>(Store.s_stats);
			Store.s_user.achievements = Store.s_achieved.ToList();
			bool ok = Store.Write();
			SteamAPI.Post(new UserStatsStored_t { m_nGameID = Store.s_app.appId, m_eResult = ok ? EResult.k_EResultOK : EResult.k_EResultFail });
			foreach (string name in unlocked) SteamAPI.Post(new UserAchievementStored_t { m_nGameID = Store.s_app.appId, m_rgchAchievementName = name });
			return true;
		}
		public static bool GetAchievement(string name, out bool achieved) {
			achieved = Store.s_achieved.Contains(name);
			return Store.Known(name);
		}
		public static bool SetAchievement(string name) {
			if (!Store.Known(name)) return false;
			if (!Store.s_achieved.Contains(name)) Store.s_achieved.Add(name);
			return true;
		}
		public static bool IndicateAchievementProgress(string name, uint cur, uint max) {
			if (!Store.Known(name)) return false;
			SteamAPI.Post(new UserAchievementStored_t { m_nGameID = Store.s_app.appId, m_rgchAchievementName = name, m_nCurProgress = cur, m_nMaxProgress = max });
			return true;
		}
		/// <summary>"name" or "desc" of a known achievement; otherwise empty.</summary>
		public static string GetAchievementDisplayAttribute(string name, string key) {
			if (!Store.Known(name)) return string.Empty;
			Store.Achievement a = Store.s_app.achievements[name];
			return (key == "name" ? a.name : key == "desc" ? a.desc : null) ?? string.Empty;
		}
		public static SteamAPICall_t GetNumberOfCurrentPlayers() { return SteamAPI.Call(new NumberOfCurrentPlayers_t { m_bSuccess = 1, m_cPlayers = 1 }); }
		/// <summary>Found only if pre-made in the app data or created earlier.</summary>
		public static SteamAPICall_t FindLeaderboard(string name) { return Found(Store.Handle(name)); }
		public static SteamAPICall_t FindOrCreateLeaderboard(string name, ELeaderboardSortMethod sort, ELeaderboardDisplayType display) {
			if (Store.Handle(name) == 0 && !string.IsNullOrEmpty(name)) {
				Store.s_user.leaderboards.Add(new Store.Board { name = name });
				Store.Write();
			}
			return Found(Store.Handle(name));
		}
		static SteamAPICall_t Found(ulong h) { return SteamAPI.Call(new LeaderboardFindResult_t { m_hSteamLeaderboard = new SteamLeaderboard_t(h), m_bLeaderboardFound = (byte)(h != 0 ? 1 : 0) }); }
		public static string GetLeaderboardName(SteamLeaderboard_t h) { return Store.Get(h)?.name ?? string.Empty; }
		public static int GetLeaderboardEntryCount(SteamLeaderboard_t h) { return Store.Get(h)?.entries.Count ?? 0; }
		/// <summary>
		/// ForceUpdate replaces the user's entry, KeepBest keeps the higher score; up to 64 details are
		/// kept. The board is written to the file at once.
		/// </summary>
		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t h, ELeaderboardUploadScoreMethod method, int score, int[] details, int count) {
			Store.Board b = Store.Get(h);
			if (b == null) return SteamAPI.Call(new LeaderboardScoreUploaded_t { m_hSteamLeaderboard = h, m_nScore = score });
			bool force = method == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate;
			Store.Entry e = b.entries.Find(x => x.user == Store.LocalUser);
			int before = e == null ? 0 : Store.Rank(b, e);
			bool changed = e == null || (force ? score != e.score : score > e.score);
			if (e == null) b.entries.Add(e = new Store.Entry { user = Store.LocalUser });
			// A tie ranks by when the score was reached, so an unchanged score keeps its place.
			if (changed) { e.score = score; e.order = b.entries.Max(x => x.order) + 1; }
			if (changed || force) e.details = (details ?? new int[0]).Take(Math.Clamp(count, 0, 64)).ToArray();
			e.name = SteamFriends.GetPersonaName();
			Store.Write();
			return SteamAPI.Call(new LeaderboardScoreUploaded_t {
				m_bSuccess = 1, m_hSteamLeaderboard = h, m_nScore = score, m_bScoreChanged = (byte)(changed ? 1 : 0),
				m_nGlobalRankNew = Store.Rank(b, e), m_nGlobalRankPrevious = before });
		}
		/// <summary>
		/// Global: ranks start..end (1-based). GlobalAroundUser: the user's rank + start .. + end, empty
		/// without a user entry. Both are clamped to the board, which sorts descending, ties by the
		/// earlier score.
		/// </summary>
		public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t h, ELeaderboardDataRequest request, int start, int end) {
			Store.Board b = Store.Get(h);
			List<Store.Entry> ranked = b == null ? new List<Store.Entry>() : Store.Ranked(b);
			if (request == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser) {
				int user = ranked.FindIndex(x => x.user == Store.LocalUser) + 1;
				if (user == 0) { start = 1; end = 0; } else { start += user; end += user; }
			}
			List<(LeaderboardEntry_t entry, int[] details)> rows = new List<(LeaderboardEntry_t, int[])>();
			for (int r = Math.Max(start, 1), last = Math.Min(end, ranked.Count); r <= last; r++) {
				Store.Entry e = ranked[r - 1];
				rows.Add((new LeaderboardEntry_t { m_steamIDUser = new CSteamID(e.user), m_nGlobalRank = r, m_nScore = e.score }, (e.details ?? new int[0]).ToArray()));
			}
			Store.s_downloads.Add(rows);
			return SteamAPI.Call(new LeaderboardScoresDownloaded_t {
				m_hSteamLeaderboard = h, m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t((ulong)Store.s_downloads.Count), m_cEntryCount = rows.Count });
		}
		/// <summary>Copies up to detailsMax details; m_cDetails is the number copied.</summary>
		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t h, int index, out LeaderboardEntry_t entry, int[] details, int detailsMax) {
			entry = default(LeaderboardEntry_t);
			ulong id = h.m_SteamLeaderboardEntries;
			if (id == 0 || id > (ulong)Store.s_downloads.Count) return false;
			List<(LeaderboardEntry_t entry, int[] details)> rows = Store.s_downloads[(int)id - 1];
			if (index < 0 || index >= rows.Count) return false;
			entry = rows[index].entry;
			int n = Math.Max(0, Math.Min(Math.Min(detailsMax, rows[index].details.Length), details == null ? 0 : details.Length));
			if (n > 0) Array.Copy(rows[index].details, details, n);
			entry.m_cDetails = n;
			return true;
		}
	}

	/// <summary>The app data, the user's stored file and the current (not yet stored) stats.</summary>
	internal static class Store {
		internal const ulong LocalUser = 76561190000000001;
#pragma warning disable CS0649 // filled in by the JSON reader
		internal class App { public uint appId; public Dictionary<string, int> stats = new Dictionary<string, int>(); public Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>(); public List<string> leaderboards = new List<string>(); }
		internal class Achievement { public string name, desc; }
#pragma warning restore CS0649
		internal class User { public Dictionary<string, int> stats = new Dictionary<string, int>(); public List<string> achievements = new List<string>(); public List<Board> leaderboards = new List<Board>(); }
		internal class Board { public string name; public List<Entry> entries = new List<Entry>(); }
		internal class Entry { public ulong user; public string name; public int score; public int[] details = new int[0]; public int order; }

		static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
		internal static App s_app;
		/// <summary>Stats and achievements as last stored; boards as they are.</summary>
		internal static User s_user;
		internal static Dictionary<string, int> s_stats;
		internal static List<string> s_achieved;
		internal static readonly List<List<(LeaderboardEntry_t entry, int[] details)>> s_downloads = new List<List<(LeaderboardEntry_t, int[])>>();

		static string FilePath {
			get {
				string path = Environment.GetEnvironmentVariable("STEAM_STANDIN_FILE");
				return string.IsNullOrEmpty(path) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "steam-standin", "user.json") : path;
			}
		}
		internal static bool Load() {
			s_app = JsonSerializer.Deserialize<App>(File.ReadAllText(UnityEngine.Engine.Settings("SteamApp.json")), s_json);
			string path = FilePath;
			s_user = File.Exists(path) ? JsonSerializer.Deserialize<User>(File.ReadAllText(path), s_json) : new User();
			foreach (string name in s_app.leaderboards) if (Handle(name) == 0) s_user.leaderboards.Add(new Board { name = name });
			s_stats = s_app.stats.ToDictionary(kv => kv.Key, kv => s_user.stats.TryGetValue(kv.Key, out int v) ? v : kv.Value);
			s_achieved = s_user.achievements.Where(Known).Distinct().ToList();
			return true;
		}
		/// <summary>Writes the stored stats and achievements and all boards.</summary>
		internal static bool Write() {
			string path = FilePath;
			try {
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
				File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(s_user, s_json));
				File.Move(path + ".tmp", path, true);
				return true;
			} catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) {
				UnityEngine.Debug.Log("Steamworks stand-in: cannot write " + path + ": " + e.Message);
				return false;
			}
		}
		internal static bool Known(string achievement) { return achievement != null && s_app.achievements.ContainsKey(achievement); }
		/// <summary>Board handles are 1-based positions in the user's board list; 0 is no board.</summary>
		internal static ulong Handle(string name) { return (ulong)(s_user.leaderboards.FindIndex(b => b.name == name) + 1); }
		internal static Board Get(SteamLeaderboard_t h) {
			ulong i = h.m_SteamLeaderboard;
			return i == 0 || i > (ulong)s_user.leaderboards.Count ? null : s_user.leaderboards[(int)i - 1];
		}
		internal static List<Entry> Ranked(Board b) { return b.entries.OrderByDescending(e => e.score).ThenBy(e => e.order).ToList(); }
		internal static int Rank(Board b, Entry e) { return Ranked(b).IndexOf(e) + 1; }
	}
}
