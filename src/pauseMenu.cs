/*
 * Pause menu actions that restore normal time speed, then load a level by index or hide the pause
 * background.
 */
using UnityEngine;

public class pauseMenu: MonoBehaviour {
	public GameObject bgPause;
	public GameObject CF;

	public void keluar (int namaLevel) {
		// Time.timeScale persists across level loads, so it is reset before loading.
		Time.timeScale = 1;
		Application.LoadLevel (namaLevel);
	}
	
	public void hideBgPause(){
		Time.timeScale = 1;
		bgPause.SetActive (false);
		CF.SetActive (true);

	}
}
