// Stand-in for the platform service (Steamworks): the handles, enums, callback structs and the
// Callback/CallResult registrations that SteamAPI.RunCallbacks delivers to.
using System;
using System.Collections.Generic;

namespace Steamworks {
	public struct SteamAPICall_t {
		public ulong m_SteamAPICall;
		public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
		public override string ToString() { return m_SteamAPICall.ToString(); }
	}
	public struct AppId_t {
		public uint m_AppId;
		public static explicit operator AppId_t(uint value) { return new AppId_t { m_AppId = value }; }
		public static explicit operator ulong(AppId_t id) { return id.m_AppId; }
		public override string ToString() { return m_AppId.ToString(); }
	}
	public struct CSteamID : IEquatable<CSteamID> {
		public ulong m_SteamID;
		public CSteamID(ulong value) { m_SteamID = value; }
		public static explicit operator ulong(CSteamID id) { return id.m_SteamID; }
		public static bool operator ==(CSteamID a, CSteamID b) { return a.m_SteamID == b.m_SteamID; }
		public static bool operator !=(CSteamID a, CSteamID b) { return a.m_SteamID != b.m_SteamID; }
		public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
		public override bool Equals(object other) { return other is CSteamID id && Equals(id); }
		public override int GetHashCode() { return m_SteamID.GetHashCode(); }
		public override string ToString() { return m_SteamID.ToString(); }
	}
	public struct SteamLeaderboard_t : IEquatable<SteamLeaderboard_t> {
		public ulong m_SteamLeaderboard;
		public SteamLeaderboard_t(ulong value) { m_SteamLeaderboard = value; }
		public static bool operator ==(SteamLeaderboard_t a, SteamLeaderboard_t b) { return a.m_SteamLeaderboard == b.m_SteamLeaderboard; }
		public static bool operator !=(SteamLeaderboard_t a, SteamLeaderboard_t b) { return a.m_SteamLeaderboard != b.m_SteamLeaderboard; }
		public bool Equals(SteamLeaderboard_t other) { return m_SteamLeaderboard == other.m_SteamLeaderboard; }
		public override bool Equals(object other) { return other is SteamLeaderboard_t b && Equals(b); }
		public override int GetHashCode() { return m_SteamLeaderboard.GetHashCode(); }
		public override string ToString() { return m_SteamLeaderboard.ToString(); }
	}
	public struct SteamLeaderboardEntries_t {
		public ulong m_SteamLeaderboardEntries;
		public SteamLeaderboardEntries_t(ulong value) { m_SteamLeaderboardEntries = value; }
		public override string ToString() { return m_SteamLeaderboardEntries.ToString(); }
	}
	/// <summary>
	/// Steamworks.NET's LeaderboardEntry_t also has a UGC handle, m_hUGC; this one has only the
	/// user, rank, score and detail count.
	/// </summary>
	public struct LeaderboardEntry_t {
		public CSteamID m_steamIDUser;
		public int m_nGlobalRank, m_nScore, m_cDetails;
	}

	/// <summary>
	/// Each enum keeps only the members used here, with the numbers Steamworks gives them; the real
	/// enums have more, such as ascending sort, time display types and friends-only requests.
	/// </summary>
	public enum EResult { k_EResultOK = 1, k_EResultFail = 2 }
	public enum ELeaderboardSortMethod { k_ELeaderboardSortMethodDescending = 2 }
	public enum ELeaderboardDisplayType { k_ELeaderboardDisplayTypeNumeric = 1 }
	public enum ELeaderboardUploadScoreMethod { k_ELeaderboardUploadScoreMethodKeepBest = 1, k_ELeaderboardUploadScoreMethodForceUpdate = 2 }
	public enum ELeaderboardDataRequest { k_ELeaderboardDataRequestGlobal = 0, k_ELeaderboardDataRequestGlobalAroundUser = 1 }

	// Callback ids are the stand-in's own numbering; the game only logs them.
	public struct UserStatsUnloaded_t { public const int k_iCallback = 1; public CSteamID m_steamIDUser; }
	public struct UserStatsReceived_t { public const int k_iCallback = 2; public ulong m_nGameID; public EResult m_eResult; public CSteamID m_steamIDUser; }
	public struct UserStatsStored_t { public const int k_iCallback = 3; public ulong m_nGameID; public EResult m_eResult; }
	public struct UserAchievementStored_t {
		public const int k_iCallback = 4;
		public ulong m_nGameID;
		public bool m_bGroupAchievement;
		public string m_rgchAchievementName;
		public uint m_nCurProgress, m_nMaxProgress;
	}
	public struct PersonaStateChange_t { public const int k_iCallback = 5; public ulong m_ulSteamID; public int m_nChangeFlags; }
	public struct NumberOfCurrentPlayers_t { public const int k_iCallback = 6; public byte m_bSuccess; public int m_cPlayers; }
	public struct LeaderboardFindResult_t { public const int k_iCallback = 7; public SteamLeaderboard_t m_hSteamLeaderboard; public byte m_bLeaderboardFound; }
	public struct LeaderboardScoresDownloaded_t {
		public const int k_iCallback = 8;
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
		public int m_cEntryCount;
	}
	public struct LeaderboardScoreUploaded_t {
		public const int k_iCallback = 9;
		public byte m_bSuccess, m_bScoreChanged;
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public int m_nScore, m_nGlobalRankNew, m_nGlobalRankPrevious;
	}
	public struct GameOverlayActivated_t { public const int k_iCallback = 10; public byte m_bActive; }

	/// <summary>A handler for every posted callback of type T, until its owner is destroyed.</summary>
	public sealed class Callback<T> {
		public delegate void DispatchDelegate(T param);
		static readonly List<Callback<T>> s_all = new List<Callback<T>>();
		DispatchDelegate m_func;

		/// <summary>Registering the same handler again replaces the earlier registration.</summary>
		public static Callback<T> Create(DispatchDelegate func) {
			// In Steamworks.NET every Create adds a further registration, so the same handler
			// would run once for each one; here the earlier registration is removed.
			s_all.RemoveAll(c => c.m_func.Equals(func));
			Callback<T> cb = new Callback<T> { m_func = func };
			s_all.Add(cb);
			return cb;
		}
		internal static void Dispatch(T data) {
			// Steamworks.NET keeps calling a handler until its Callback is disposed or
			// unregistered; this stub has neither and instead drops a handler once its target
			// engine object is destroyed.
			s_all.RemoveAll(c => !SteamAPI.Alive(c.m_func));
			foreach (Callback<T> c in s_all.ToArray()) c.m_func(data);
		}
	}

	/// <summary>Waits for one API call's result; active from Set until RunCallbacks delivers it.</summary>
	public sealed class CallResult<T> {
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);
		static readonly Dictionary<ulong, CallResult<T>> s_waiting = new Dictionary<ulong, CallResult<T>>();
		APIDispatchDelegate m_func;
		ulong m_call;

		public static CallResult<T> Create(APIDispatchDelegate func = null) { return new CallResult<T> { m_func = func }; }
		/// <summary>A call still pending from an earlier Set is dropped.</summary>
		public void Set(SteamAPICall_t call, APIDispatchDelegate func = null) {
			if (m_call != 0) s_waiting.Remove(m_call);
			if (func != null) m_func = func;
			m_call = call.m_SteamAPICall;
			if (m_call != 0) s_waiting[m_call] = this;
		}
		public bool IsActive() { return m_call != 0; }
		internal static void Deliver(ulong call, T data) {
			if (!s_waiting.Remove(call, out CallResult<T> cr) || cr.m_call != call) return;
			cr.m_call = 0;
			// bIOFailure is always false here, while Steamworks.NET passes true when the call
			// failed.
			if (cr.m_func != null && SteamAPI.Alive(cr.m_func)) cr.m_func(data, false);
		}
	}
}
