using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds a UI text reference; Start and Update do nothing.
/// </summary>
public class MissionRemain : MonoBehaviour {
    public Text RemainText;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
