/*
 * Persists across level loads as the static singleton and loads Menu for index -1; other indexes
 * do nothing.
 */
using UnityEngine;

public class GameManager : MonoBehaviour {
	public static GameManager singleton;

	public GameAnalytics ga = new GameAnalytics();

	void Awake() {
		singleton = this;
		DontDestroyOnLoad(gameObject);
	}

	//-1 opens the main menu
	public void OpenScene(int index) {
		if (index == -1)
			Application.LoadLevel("Menu");
	}
}
