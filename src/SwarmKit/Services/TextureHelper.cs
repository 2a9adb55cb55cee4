/*
 * Loads a PNG embedded in a mod's assembly into a new texture. The resource name is the parts
 * joined with dots, such as "SwarmKit.FirstPerson", "Assets", "bar_back.png".
 */
using System.Reflection;
using UnityEngine;

namespace SwarmKit.Services;

public static class TextureHelper
{
    /// <summary>
    /// The texture, or null with a warning when the resource is missing or unreadable.
    /// </summary>
    public static Texture2D LoadPng(Assembly assembly, params string[] parts)
    {
        var name = string.Join(".", parts);
        using var stream = assembly.GetManifestResourceStream(name);
        if (stream == null)
        {
            SwarmKitLog.Warn($"Ressource {name} introuvable.");
            return null;
        }

        using var bytes = new MemoryStream();
        stream.CopyTo(bytes);
        var texture = new Texture2D(2, 2);
        if (ImageConversion.LoadImage(texture, bytes.ToArray())) return texture;

        SwarmKitLog.Warn($"Ressource {name} illisible.");
        return null;
    }
}
