/*
 * Starts the mod in the stand-in host, presses the toggle key, moves the mouse, and prints each
 * second whether first person is active, the camera's pose and what the GUI drew.
 */
using Example;
using SwarmKit.FirstPerson;
using UnityEngine;

var host = new Host();
for (var second = 1; second <= 6; second++)
{
    if (second == 2) Input.KeysDown.Add(KeyCode.F6);
    // Turns right during the fifth second, then looks down at the ground during the sixth.
    Input.Axes["Mouse X"] = second == 5 ? 0.5f : 0f;
    Input.Axes["Mouse Y"] = second == 6 ? -1f : 0f;
    host.Step(60);

    var camera = host.Scene.Camera;
    Console.WriteLine($"t = {second} s : première personne {(FirstPersonMod.Camera.IsActive ? "active" : "inactive")}, "
        + $"caméra {camera.transform.position}, rotation {camera.transform.rotation}, champ {camera.fieldOfView:0}°");
    foreach (var drawn in GUI.Drawn)
        Console.WriteLine($"  {drawn.Kind} {drawn.Text} {drawn.Rect} {drawn.Color}");
}
host.Quit();
