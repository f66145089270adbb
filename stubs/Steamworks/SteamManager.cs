// Stand-in for the platform service (Steamworks): the SteamManager behaviour. It creates itself on
// the first query of Initialized, survives scene loads, starts the stand-in client (SteamAPI.Init)
// and runs SteamAPI.RunCallbacks every frame.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour {
	static SteamManager s_instance;
	bool m_initialized;

	public static bool Initialized {
		get {
			if (!s_instance) new GameObject("SteamManager").AddComponent<SteamManager>();
			return s_instance && s_instance.m_initialized;
		}
	}

	void Awake() {
		if (s_instance) { Destroy(gameObject); return; }
		s_instance = this;
		DontDestroyOnLoad(gameObject);
		m_initialized = SteamAPI.Init();
	}
	void Update() { if (m_initialized) SteamAPI.RunCallbacks(); }
	void OnDestroy() { if (s_instance == this) s_instance = null; }
}
