/*
 * Keeps AI behavior and personality tables behind one shared instance. Each table is read from a
 * text asset under Resources path Values/ and is keyed by id text. Each load method must run
 * before its matching getter.
 */
using UnityEngine;

public class AIManager {

	private JSONObject m_jBehaviorData;
	private JSONObject m_jPersonalityData;

	public AIManager() {
		// Every construction, whether direct or from getInstance, replaces the shared instance.
		s_oInstance = this;
	}

	private static AIManager s_oInstance = null;

	public static AIManager getInstance() {
		if (s_oInstance == null) {
			s_oInstance = new AIManager ();
		}
		return s_oInstance;
	}

	public void loadPersonality(string strName) {
		TextAsset behavior = Resources.Load<TextAsset> ("Values/" + strName);
		PersonalityDeserializer deserializer = new PersonalityDeserializer ();
		m_jPersonalityData = deserializer.deserialize (behavior.ToString ());
	}

	public JSONObject getPersonalityById(int iPersonalityId) {
		return m_jPersonalityData.optJSONObject(iPersonalityId.ToString());
	}

	public void loadBehavior(string strName) {
		TextAsset behavior = Resources.Load<TextAsset> ("Values/" + strName);
		BehaviorDeserializer deserializer = new BehaviorDeserializer ();
		m_jBehaviorData = deserializer.deserialize (behavior.ToString ());
	}

	public JSONObject getBehaviorById(int iBehaviorId) {
		// Looks the id up by its decimal text, so 7 becomes "7"; returns null if the id is absent
		// or its value is not a JSONObject.
		return m_jBehaviorData.optJSONObject(iBehaviorId.ToString());
	}
}
