/*
 * Where the first-person camera stands: at the eyes of each Tem (Temtem), or at a fixed height
 * above each Tem's middle (Normalized).
 */
namespace SwarmKit.FirstPerson.Models;

public enum CameraView
{
    Temtem,
    Normalized,
}
