using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Watches the frame rate each frame and, every frequency seconds while autoAdjustEnabled is set,
/// steps each enabled quality setting down when below desiredFps or up when above it. Each setting
/// uses its own margins, so between them there is a band where that setting is left alone.
/// </summary>
public class AdjustSettingsManager : MonoBehaviour {
    [SerializeField] private Terrain mainTerrain;
    [SerializeField] private Camera mainCamera;
    public Text fpsText;  //Fps text ui element optional
    public bool useFpsText;  //Use the ui alement?
    public bool autoAdjustEnabled = true; //Automatically change settings?
    public bool roundFps = true; //improve effeciency by rounding the frames so the gpu doesnt have to constantly change to represent the exact frame
    [Range(10, 100)]
    public int fpsFontSize = 64;  //fpsFontSize
    public bool changeFpsTextColorBasedOnFramerate = true; //change color of the fpsText/fpsobject? will increase cpu max useage slightly
    public Gradient colorGradient; //color gradient to be applied to fpsText UI element this represents the fps performance (can be edited in inspector for custom gradient)
    [Range(1, 10)]
    public float colorChangeSpeed = 2; //how fast should the color be changed? lerp
    public bool autoLoadSavedSettingsOnRestart = true; //automatically load saved settings from computer. Usefull for devloping or restarts on final project
    public bool showSaveDataInDebug;
    public bool displayFpsInDebug;
    public bool displayCommonChangesInDebug;
    public bool showRemoteRecivesInDebug = true;
    public bool autoSaveSettingsForLoad = true; //Save Settings for loading
    [Range(10, 60)]
    public int desiredFps = 40; //how fast  should the fps be? this is the thing that decides what settings to adjust
    public int thresholdAboveDesiredResUp = 5; //How far about the desired framerate until the settings can automatically adjust upwards. (before / after)
    public int thresholdBelowDesiredResDown = 20; //How for below the desired framerate until the settings can automatically adjust down (before / after)
    [Range(1, 10)]
    public int maxPixelLightCount = 5; //Maximum pixel light coount display once desired framerate exceeded. 
    [Range(1, 3)]
    public int minTextureCompression = 2; //minimum texture resolution. will default to this one fps is under thresholdBelowDesiredRedDown
    public int maxShadowDistance = 500;  //max shadow distance once desired framerate exceeded. 
    public int minShadowDistance = 40; //min shadow distance once fps under desired framerate. note that below fps under this the decreasing pixellightcount setting will trigger
    public int shadowDistanceAdd = 10; //how much should shadow distance be changed when upscaling
    public int minRenderDistance = 250; //render distance will not be decreased below this distance
    public int maxRenderDistance = 750; //max distance allowed for render distance when fps exceeding target framerate
    public int minTerrainDetailDistance = 60; //minimum terrain detail distance once below target fps
    public int maxTerrainDetailDistance = 250; //maximum terrain detail distance allowed once target fps met
    [Range(1, 20)]
    public int detaldistanceSubtration = 10; //subtract detaldistanceSubtration from terrain detail distance once fps is below target
    [Range(1, 100)]
    public int renderDistanceAdd = 10; //add this amount to render distance once fps has exceeded desired fps
    [Range(2,10)]
    public float frequency = 5; //how long until it can run again? this improves effeciency
    [Range(0.01f, 0.99f)]
    public float burstFixPercentUnderFramerate = 0.5f; //if framerate is below this % for desired fps then do burst fix optimize check
    [Range(1, 10)]
    public int burstFixCount = 2; // whne optmize is above this many times do that many optimize times
    public bool displayStatsInDebug = true; //Show output of different statuses
    public bool burstFixIfUnderThresholdPercent = true; //should the assest go immediately optimize multiple times if it is under framerate?
    public bool affectRenderDistance = true; //should we adjust renderdistance?
    public bool affectShadowDistance = true; //should we adjust shadow distance?
    public bool affectTextureResolution = true; //should we adjust textures?
    public bool affectSoftVegetation = true; //should we soft vegetation?
    public bool affectPixelLightCount; //should we adjust pixel light count?
    public bool affectTerrainDetalDistance = true; //should we affect overall terrain detail distance?
    [SerializeField] private bool quickOptimizeOnStartup = true; //should the script run a check and optimise on script start(should only be used on main menu) Set in inspector warning dont edit in code.
    [Range(1, 10)]
    [SerializeField] private int startupOptimizeTimes = 2; //how many times should the quick optimize run?
    /// <summary>
    /// Starts at 0, so the first Update with auto adjust on runs a pass at once.
    /// </summary>
    private float ctime; //CTIme for updat effeciency
    private float deltaTime = 0f;//used for fps calculation
    private float fps; //fps

    /// <summary>
    /// Deals with warnings. Initializes mainCamera and mainTerrain
    /// </summary>
    void Awake() {
        Debug.Log("If you see this message Adjust settings works!");
        if (mainCamera == null) { //Camera null? let us try to resolve it.
            Debug.LogWarning("No camera gameobject assigned. Automatically finding camera.");
            mainCamera = Camera.main; //Reference main camera
            if (mainCamera != null) { Debug.Log("Main Camera found. Please assign the camera next time"); } // if mainCamera is not null success message
            if (mainCamera == null) {  //if still null than we will have a other error.
                Debug.LogError("No camera found. affectRenderDistance is now disabled.");//send it to error console
                affectRenderDistance = false; // set to false so we cant use render distance
            }
        }
        if (mainTerrain == null) { // same check for terrain.
            Debug.LogWarning("No terrain gameobject assigned. Automatically finding terrain.");
            mainTerrain = Terrain.activeTerrain;
            if (mainTerrain != null) { Debug.Log("Main terrain found. Please assign the terrain next time"); }
            if (mainTerrain == null) {
                Debug.LogError("No terrain found. affectTerrainDetailDistance is now disabled.");
                affectTerrainDetalDistance = false;
            }
        }

        if(fpsText == null) { //if no text assigned just go ahead and say no
            Debug.LogWarning("No fps Text assigned. Disabling Option."); //give a warning
            useFpsText = false; //set to false so we cant activate. 
        }

        // Loading comes before the startup optimize so those passes start from the restored
        // values.
        if (autoLoadSavedSettingsOnRestart) {
            LoadSavedSettings();
        }

        // fps is still 0 here because Update has not run, so every "below desired" rule fires and
        // startup passes can only lower quality.
        if (quickOptimizeOnStartup) { //check if we should optimize on scene start.
            Optimize(startupOptimizeTimes); //pass in amound. 
        }
        if (useFpsText) {//if we using this element than change the settings
            ManageFPSText();
        }
    }

    /// <summary>
    /// Calculates the fps and runs the optimization at the set frequency
    /// </summary>
    void Update() {
        // Averages the frame time, giving the newest frame half the weight. From 0.02 s with a
        // 0.04 s frame: (0.02 + 0.04) / 2 = 0.03 s, about 33 fps. At a steady frame time t the
        // value settles on t.
        deltaTime += Time.deltaTime;//calc delta time
        deltaTime /= 2;
        fps = 1f / deltaTime;//calc fps

        if (useFpsText) {//if we using this element than change the settings
            ManageFPSText();
        }
        if (displayFpsInDebug) { //print the fps?
            Debug.Log("Fps: " + fps);
        }
        if (autoAdjustEnabled == false) { //if we dont need to do anything just cancel now!
            return;
        }

        ctime -= Time.deltaTime; //update the time and subtract to allow execute in a set period of time.
        if (ctime <= 0) { //if frequency limit reached allow update again.
            // A burst runs burstFixCount passes and then the regular single pass, so with 2 a slow
            // interval gets 3 passes.
            if (burstFixIfUnderThresholdPercent && desiredFps * burstFixPercentUnderFramerate >= fps) { //if the fps is far below the desired fps run extra optimize passes
                if (displayStatsInDebug) { Debug.Log("Bursting fix!"); }
                Optimize(burstFixCount);
            }
            // This is set after the burst passes, so any ctime added during them is dropped. The
            // single pass below runs after the reset, so its additions do lengthen the wait.
            ctime = frequency; //reset ctime
            Optimize(1); //optimize
        }
    }

    /// <summary>
    /// Manage frames per second text and color
    /// </summary>
    void ManageFPSText() {
        float percentage = 0f; // default to 0 just so there isnt a error that doesnt make sense.
        if (useFpsText) { // if active

            if (fpsText == null) {//in the case that none was assigned
                if (displayStatsInDebug) {
                    Debug.Log("No fps text disabling option.");
                    useFpsText = false;
                } return;
            }
            if (roundFps) { //round fps to optimize effeciency
                // This writes the rounded value back into fps, so Optimize compares whole numbers
                // once rounding is on.
                fps = Mathf.RoundToInt(fps);
            }
            fpsText.text = "" + fps; //set fps
        }
        // Maps the rate onto the gradient by a fixed 60 fps, not desiredFps: 30 fps gives 0.5 and
        // 60 fps gives 1.
        percentage = fps / 60; //get %
        if (changeFpsTextColorBasedOnFramerate) { //if person allowed then chante fps text color in there consent
            // Each frame the colour moves colorChangeSpeed * deltaTime of the way toward the
            // target. At speed 2 and 60 fps that is about 0.033 per frame, so changes fade in
            // rather than jump.
            fpsText.color = Color.Lerp(fpsText.color, colorGradient.Evaluate(percentage), colorChangeSpeed * Time.deltaTime); //evaluate color and fade between it. Use the % to modify for each fps muanual and custom gradient
            fpsText.fontSize = fpsFontSize; //change fps size to inspector
            if (displayCommonChangesInDebug) {
                Debug.Log("Setting fps font size to: " + fpsFontSize);
            }
        }
    }

    /// <summary>
    /// Toggle the bool on and off
    /// </summary>
    public void ToggleEnabled() {
        if (showRemoteRecivesInDebug) {
            Debug.Log("Remote Command Recived: Toggling Enabled Status ");
        }
        if (autoAdjustEnabled) {
            autoAdjustEnabled = false;
        } else { autoAdjustEnabled = true; }
    }

    /// <summary>
    /// Toggle boo based on given input
    /// </summary>
    public void Enabled(bool changeEnabled) { // change enabled using custom input. intended for remote stuff like mobile
        if (showRemoteRecivesInDebug) {
            Debug.Log("Remote Command Recived: Changing Enabled Status to " + changeEnabled);
        }
        if (changeEnabled) {
            autoAdjustEnabled = true; //obvious
        } else if (changeEnabled == false) {
            autoAdjustEnabled = false; //pretty obvious
        }
    }

    /// <summary>
    /// Quickly force a optomize run without waiting for next frequency.
    /// </summary>
    public void ImproveSettings() {

        if (showRemoteRecivesInDebug) {
            Debug.Log("Remote Command Recived: Improving Settings");
        }
        Optimize(1); //execute instantly
    }

    /// <summary>
    /// Set the main camera for this assest. Take a custom input and set to there's
    /// </summary>
    /// <param name="cam"></param>
    public void SetMainCamera(Camera cam) {
        if (showRemoteRecivesInDebug) {
            Debug.Log("Remote Command Recived: Changing Main Camera from " + mainCamera + " to " + cam);
        }
        if (cam == null) { //if camera null then cancel. we aren't going to wait for nulls.
            Debug.Log("Camera assigned is invalid. Not using assigned camera.");
            return;
        }
        mainCamera = cam;
    }

    /// <summary>
    /// set the terrain in use. using custom input (remote).
    /// </summary>
    /// <param name="terrain"></param>
    public void SetMainTerrain(Terrain terrain) {
        if (showRemoteRecivesInDebug) {
            Debug.Log("Remote Command Recived: Changing Main Terrain from " + mainTerrain + " to " + terrain);
        }
        if (terrain == null) {//same check as in the camera
            Debug.Log("terrain assigned is invalid. Not using assigned terrain.");
            return;
        }
        mainTerrain = terrain;
    }

    /// <summary>
    /// Set the desired fps that we are going to use in the algoritm
    /// </summary>
    /// <param name="fps"></param>
    public void SetDesiredFPS(int fps) {
        if (showRemoteRecivesInDebug) {
            Debug.Log("Desired Fps changed to " + fps + ", From " + desiredFps);
        }
        desiredFps = fps;
    }

    /// <summary>
    /// Clears the saved settings.
    /// </summary>
    public void ClearSavedSettings() { //Warning only use while developing.
        if (showRemoteRecivesInDebug) {
            Debug.Log("Command Recived: Clearing Saved Settings");
        }
        if (showSaveDataInDebug || displayStatsInDebug) {
            Debug.Log("Erasing saved settings.");
        }

        //This is where we clear the settings for next time
        PlayerPrefs.DeleteKey("settings_SD"); //Shadow Distance
        PlayerPrefs.DeleteKey("settings_RD"); //Render Distance
        PlayerPrefs.DeleteKey("settings_SV"); //Soft Vegetations
        PlayerPrefs.DeleteKey("settings_TL"); //Texture Limit
        PlayerPrefs.DeleteKey("settings_PC"); //Pixelight Count
        PlayerPrefs.DeleteKey("settings_DD"); //Terrain Detal Distance
    }

    /// <summary>
    /// Save the current settings to use when loading
    /// </summary>
    public void SaveCurrentSettings() {
        if (showRemoteRecivesInDebug) {
            Debug.Log("Command Recived: Saving Current Settings");
        }
        //This is where we save the current settings to next time
        PlayerPrefs.SetFloat("settings_SD", QualitySettings.shadowDistance); //Shadow Distance
        if (mainCamera != null) {
            PlayerPrefs.SetFloat("settings_RD", mainCamera.farClipPlane); //Render Distance
        }
        // Stored as bool.ToString(), which LoadSavedSettings compares against true.ToString().
        PlayerPrefs.SetString("settings_SV", QualitySettings.softVegetation.ToString()); //Soft Vegetation
        PlayerPrefs.SetInt("settings_TL", QualitySettings.masterTextureLimit); //Texture Limit
        PlayerPrefs.SetInt("settings_PC", QualitySettings.pixelLightCount); //Pixel Light Count
        if (showSaveDataInDebug == true) {
            Debug.Log("Saving Data... Shadow Distance: " + PlayerPrefs.GetFloat("settings_SD") + ". Render Distance: " + PlayerPrefs.GetFloat("settings_RD"));
        }
        if (mainTerrain != null) {
            PlayerPrefs.SetFloat("settings_DD", mainTerrain.detailObjectDistance); //Terrain Detal Distance
        }
    }

    /// <summary>
    /// load saved settings
    /// </summary>
    public void LoadSavedSettings() {
        if (showRemoteRecivesInDebug) {
            Debug.Log("Command Recived: Loading saved settings");
        }
        // PlayerPrefs.GetFloat returns 0 for a missing key, so a 0 here means nothing has been
        // saved yet.
        if (PlayerPrefs.GetFloat("settings_SD") == 0 || PlayerPrefs.GetFloat("settings_RD") == 0) { //Check for null values due to they will just cause a error and not give any information
            Debug.LogError("One or more saved values for settings are null or 0. This is likley because it is the first launch on this computer. If this error persists check your settings.");
            Debug.Log("Skipping the loading of the settings.");
            return;
        }
        //This is where we load the settings from last time
        QualitySettings.shadowDistance = PlayerPrefs.GetFloat("settings_SD"); //Shadow Distance
        if (mainCamera != null) {
            mainCamera.farClipPlane = PlayerPrefs.GetFloat("settings_RD"); //Render Distance
        }
        // Anything other than the exact text of true, including a missing key, turns soft
        // vegetation off.
        if (PlayerPrefs.GetString("settings_SV") == true.ToString()) { //Sort Vegetation
            QualitySettings.softVegetation = true;
        } else { QualitySettings.softVegetation = false; }
        QualitySettings.masterTextureLimit = PlayerPrefs.GetInt("settings_TL"); //Texture Limit
        QualitySettings.pixelLightCount = PlayerPrefs.GetInt("settings_PC"); // Pixel Light Count
        if (mainTerrain != null) {
            mainTerrain.detailObjectDistance = PlayerPrefs.GetFloat("settings_DD");//Terrain Detail Distance
        }
    }

    /// <summary>
    /// Method to optimize
    /// </summary>
    void Optimize(int times) {
        for (int i = 0; i < times; i++) //run [times] times
        {
            if (affectShadowDistance == true) { //if user wants to change shadow distance
                // The bound is checked before the fixed step of 5, so the value can end below
                // minShadowDistance. With a minimum of 40, 42 becomes 37.
                if (fps < desiredFps && QualitySettings.shadowDistance > minShadowDistance) { //if fps is below desired and shadow distance isnt at minimum
                    QualitySettings.shadowDistance -= 5; //Improve performance by lowering shadow distance
                    if (autoSaveSettingsForLoad) { //if user wants to save
                        SaveCurrentSettings(); //save settings
                    }
                    if (displayStatsInDebug == true) {
                        Debug.Log("Shadow distance -5");
                    }
                }
                // Rises only above desiredFps + 10, which leaves a band where shadow distance
                // holds. At 40 fps desired, nothing changes between 40 and 50.
                if (fps > desiredFps + 10 && QualitySettings.shadowDistance < maxShadowDistance) { //if fps bigger than desired fps and shadow distance is below the maximum
                    QualitySettings.shadowDistance += shadowDistanceAdd; //change to shadow distance
                    if (autoSaveSettingsForLoad) { //if user wants to save
                        SaveCurrentSettings(); //save settings
                    }
                    if (displayStatsInDebug) {
                        Debug.Log("Shadow distance +" + shadowDistanceAdd);
                    }
                }
            }



            if (affectRenderDistance == true) {
                // Only reached when a camera exists, because Awake clears affectRenderDistance
                // when none is found.
                if (fps < desiredFps && mainCamera.farClipPlane > minRenderDistance) { //should we affect render distance?
                    mainCamera.farClipPlane -= 5; //Improve performance by lowering render distance
                    if (autoSaveSettingsForLoad) {
                        SaveCurrentSettings();
                    }
                    if (displayStatsInDebug) {
                        Debug.Log("Render Distance -5");
                    }
                }
                // The upper margin is only 2 fps, and the step up (renderDistanceAdd) can differ
                // from the step down of 5.
                if (fps > desiredFps + 2 && mainCamera.farClipPlane < maxRenderDistance) {
                    mainCamera.farClipPlane += renderDistanceAdd;
                    if (autoSaveSettingsForLoad) {
                        SaveCurrentSettings();
                    }
                    if (displayStatsInDebug) {
                        Debug.Log("RenderDistance +" + renderDistanceAdd);
                    }
                }
            }
            if (affectSoftVegetation == true) {//if person wants to change soft vegetation settings and stuff
                // On above desiredFps + 15 and off below desiredFps - 10. At 40 desired that is
                // above 55 and below 30, so it holds between the two.
                if (fps > desiredFps + 15 && QualitySettings.softVegetation == false) { //if fps above desired and soft vegetation is disabled
                    QualitySettings.softVegetation = true; //enable soft vegetation
                    // Adds 2 seconds to the countdown so the next pass waits after this change.
                    ctime += 2; //Increase cooldown to improve performance due if any changes made it may make a new check a output.
                    if (autoSaveSettingsForLoad) {
                        SaveCurrentSettings();
                    }
                    if (displayStatsInDebug) {
                        Debug.Log("Soft Vegetation Enabled...");
                    }
                }
                if (fps < desiredFps - 10 && QualitySettings.softVegetation == true) {//if fps is below framerate and soft vegetation is enabled
                    QualitySettings.softVegetation = false;// disable soft vegetation
                    if (autoSaveSettingsForLoad) {
                        SaveCurrentSettings(); //save the settings
                    }
                    if (displayStatsInDebug) {
                        Debug.Log("Soft Vegetation Disabled...");
                    }
                }
            }
            if (affectTextureResolution == true) { //if the person wants to change the texture resolution like lower (1/2 resolution) of all textures
                // masterTextureLimit 0 is full resolution and each step up halves texture size, so
                // lowering it raises quality.
                if (fps > desiredFps + thresholdAboveDesiredResUp && QualitySettings.masterTextureLimit > 0) { //if fps is bigger than desired by the threshold and we can still lower limit
                    QualitySettings.masterTextureLimit--; //texture limit can now be barely visible apply
                    ctime += 2; //improve performance by waiting for the next command to check due to change textures
                    if (autoSaveSettingsForLoad) {
                        SaveCurrentSettings();
                    }
                    if (displayStatsInDebug) {
                        Debug.Log("Increasing texture quality by 2x...");
                    }
                }
                // The limit only rises while it is below minTextureCompression, so this rule never
                // takes it past that value.
                if (fps <= desiredFps - thresholdBelowDesiredResDown && QualitySettings.masterTextureLimit < minTextureCompression) {// if smaller than desired and we can increase the texture limit
                    QualitySettings.masterTextureLimit++; //Increase texture limit to minimize y
                    ctime += 2; // improve performance by waiting for the next command to check due to change textures
                    if (autoSaveSettingsForLoad) {
                        SaveCurrentSettings();
                    }
                    if (displayStatsInDebug) {
                        Debug.Log("Decreasing Texture quality by 1/2...");
                    }
                }
            }
            if (affectPixelLightCount == true) { // if user wants to change pixel light count
                // Fires only when shadow distance equals minShadowDistance exactly, fps is more
                // than 15 below desired and a pixel light is left.
                if (fps < desiredFps - 15 && QualitySettings.shadowDistance == minShadowDistance && QualitySettings.pixelLightCount > 0) { //if the fps is below desired and shadowdistance is at minumim
                    QualitySettings.pixelLightCount--; //reduce the number of pixel lights
                    if (autoSaveSettingsForLoad) {
                        SaveCurrentSettings();
                    }
                    if (displayStatsInDebug) {
                        Debug.Log("PixelLightCount -1");
                    }
                }
                if (fps > desiredFps + 20 && QualitySettings.pixelLightCount < maxPixelLightCount)// if fps exceeding and we can toggle on
                {
                    QualitySettings.pixelLightCount++; // increase the number of pixel lights
                    if (autoSaveSettingsForLoad) {
                        SaveCurrentSettings();
                    }
                    if (displayStatsInDebug) {
                        Debug.Log("PixelLightCount +1");
                    }
                }
            }
            // Only reached when a terrain exists, because Awake clears affectTerrainDetalDistance
            // when none is found.
            if (affectTerrainDetalDistance == true) {//will decrease the terrain object detal distance by detaldistanceSubtration. make sure thats what you want.
                // The bound is checked before subtracting detaldistanceSubtration, so the distance
                // can end up to one step below minTerrainDetailDistance.
                if (fps < desiredFps && mainTerrain.detailObjectDistance > minTerrainDetailDistance) {
                    mainTerrain.detailObjectDistance -= detaldistanceSubtration; //decrease distance
                    if (autoSaveSettingsForLoad) {
                        SaveCurrentSettings();
                    }
                    if (displayStatsInDebug) {
                        Debug.Log("Terrain Detal Distance -" + detaldistanceSubtration);
                    }
                }
                // Rises by a fixed 10 rather than by detaldistanceSubtration, with a 6 fps margin
                // above desired.
                if (fps > desiredFps + 6 && mainTerrain.detailObjectDistance < maxTerrainDetailDistance) {
                    mainTerrain.detailObjectDistance += 10;
                    if (autoSaveSettingsForLoad) {
                        SaveCurrentSettings();
                    }
                    if (displayStatsInDebug) {
                        Debug.Log("TerrainDetail Distance +10");
                    }
                }
            }
        }
    }
}
