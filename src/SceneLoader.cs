/*
 * Switches Unity scenes by name. Before loading, it stores any ship file path and the test flag in
 * static fields of GameLogic or BuilderUI for the new scene to read.
 */
using UnityEngine;

public static class SceneLoader {
    public static void LoadMainMenu() {
        Application.LoadLevel("main menu");
    }
    
    public static void LoadNetworkMenu() {
        Application.LoadLevel("network menu");
    }
    
    public static void LoadGame(string loadShipAtFilepath, bool isTestMode) {
        GameLogic.LoadShipAtFilepath = loadShipAtFilepath;
		GameLogic.IsTestMode = isTestMode;
        Application.LoadLevel("game");
    }
    
    public static void LoadBuilder(string loadShipAtFilepath) {
        BuilderUI.LoadShipAtFilepath = loadShipAtFilepath;
        Application.LoadLevel("builder");
    }
    
    public static void LoadHostDisconnectedError() {
        Application.LoadLevel("host disconnected");
    }
}
