using UnityEngine;

/// <summary>
/// The example host: does the engine's start for ARCADE 3000. It creates one GameObject with the
/// Arcade component and runs the stand-in's player loop until Application.Quit. Arcade reads its
/// own options (--game N, --screenshot FILE, --self-test FILE) from the command line.
/// </summary>
public static class Program
{
    public static void Main()
    {
        new GameObject("Arcade").AddComponent<Arcade>();
        Host.Run();
    }
}
