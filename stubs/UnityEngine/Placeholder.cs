// Stand-in for the Unity engine (UnityEngine.dll): see stubs/README in the README.
namespace UnityEngine { }
