using UnityEngine;
using UnityEngine.SceneManagement;

// The "Loading" scene that LoadingScreen.SceneLoad opens: the loading screen with its conveyor points and texts.
public static class LoadingScene {
    public const int Index = 3;
    public static void Register() => SceneManager.Register(Index, "Loading", () => {
        var go = new GameObject("LoadingScreen");
        var points = Ui.Go("Points", go.transform).transform;
        for (int i = 0; i < 3; i++) Ui.Go("Point" + i, points).transform.localPosition = new Vector3(i, 0, 0);
        go.AddComponent<LoadingScreen>().Set("pointsCont", points).Set("loadingText", Ui.Text("Loading", go.transform)).Set("dots", Ui.Text("Dots", go.transform));
    });
}
