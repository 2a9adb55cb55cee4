/*
 * Names the mod for MelonLoader, which creates FirstPersonMod from this attribute.
 */
using MelonLoader;
using SwarmKit.FirstPerson;

[assembly: MelonInfo(typeof(FirstPersonMod), "SwarmKit FirstPerson", "1.0.0", "SwarmKit")]
