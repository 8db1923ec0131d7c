/*
 * Scene 0, "Startup", built in code: the player rig and the other objects that persist into the
 * event viewer (fade sphere, quit panel, gaze input, cursor), and the intro with its loading and
 * quit canvases. When the scene is loaded again the scripts destroy the duplicates of the
 * persistent objects, as they do in the Unity scene.
 */
using UnityEngine;
using UnityEngine.UI;

static class StartupScene
{
    public static void Create()
    {
        // Awake order matters: the fade sphere must be up before PlayerController.OnEnable shows it.
        var black = Build.Material("Fade");
        black.color = Color.black;
        var fade = Build.Shape("FadeSphere", null, Vector3.zero, Build.Quad(1f), black);
        fade.AddComponent<FadeSphereManager>();

        // PlayerController comes first on the rig, so that a duplicate rig is destroyed before its other parts wake.
        var player = Build.Go("Player", null, typeof(CharacterController), typeof(PlayerController), typeof(RecenterCamera), typeof(StoreIntegration));
        player.tag = "Player";
        var rig = Build.Go("CameraRig", player.transform, typeof(CameraRig));
        var trackingSpace = Build.Go("TrackingSpace", rig.transform);
        var head = Build.Go("CenterEyeAnchor", trackingSpace.transform, typeof(Camera), typeof(AudioListener));
        head.tag = "MainCamera";
        var cursor = Build.Go("GazeCursor", head.transform, new Vector3(0f, 0f, 2f), typeof(GazePointerManager));
        Build.Shape("CursorMesh", cursor.transform, Vector3.zero, Build.Quad(0.02f), Build.Material("Cursor"));

        var controller = PlayerController.instance != null ? PlayerController.instance : player.GetComponent<PlayerController>();

        // The quit panel (ConfirmQuitManager: its first child is what Show and Hide switch).
        var confirm = Build.Canvas("ConfirmQuit", null, Vector3.zero, Quaternion.identity, 0.25f, 400f, 200f);
        confirm.gameObject.AddComponent<ConfirmQuitManager>();
        QuitPanel(confirm.transform, controller);

        Build.Go("GazeInputManager", null, typeof(GazeInputManager));

        // The intro: a loading canvas while it plays, and its own quit canvas.
        var loading = Build.Canvas("LoadingCanvas", null, new Vector3(0f, 0f, 2f), Quaternion.identity, 0.002f, 1000f, 500f);
        Build.Image("Background", loading.transform, 0f, 0f, 1000f, 500f, Build.Panel);
        Build.Text("Title", loading.transform, 0f, 100f, 900f, 100f, "Loading the event viewer");
        var progress = Build.Tmp("Progress", loading.transform, 0f, -50f, 400f, 80f, "");
        var quit = Build.Canvas("QuitCanvas", null, new Vector3(0f, 0f, 2f), Quaternion.identity, 0.002f, 1000f, 500f);
        QuitPanel(quit.transform, controller);

        var intro = Build.Go("StartupAnimation", null, typeof(StartupAnimationManager)).GetComponent<StartupAnimationManager>();
        intro.loadingCanvas = loading.gameObject;
        intro.confirmQuitCanvas = quit.gameObject;
        intro.progressText = progress;
    }

    static void QuitPanel(Transform canvas, PlayerController controller)
    {
        var size = ((RectTransform)canvas).sizeDelta;
        var panel = Build.Image("Panel", canvas, 0f, 0f, size.x, size.y, Build.Panel).transform;
        Build.Text("Question", panel, 0f, size.y / 4f, size.x * 0.8f, size.y / 4f, "Quit the program?");
        Build.Button("Quit", panel, -size.x / 4f, -size.y / 6f, size.x / 3f, size.y / 4f, "Quit", controller, "SelectedQuit");
        Build.Button("Cancel", panel, size.x / 4f, -size.y / 6f, size.x / 3f, size.y / 4f, "Cancel", controller, "SelectedCancel");
    }
}
