/*
 * Stand-in for Il2Cpp interop's object base, from which every game and Unity object derives in an
 * Il2Cpp build: the native pointer that identifies the object, and the checked cast.
 */
namespace Il2CppInterop.Runtime.InteropTypes
{
    public abstract class Il2CppObjectBase
    {
        private static long _next;

        /// <summary>Unique to each object, as the native object's address is.</summary>
        public IntPtr Pointer { get; } = new IntPtr(Interlocked.Increment(ref _next));

        /// <summary>The object as a T, or null when it isn't one.</summary>
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}
