// Stand-in for the Unity engine's asset and renderer base types. They are partial: each part of the
// stand-in (UI, rendering, audio, animation) adds the members the game calls in its own file.
namespace UnityEngine
{
    public partial class Texture : Object { }
    public partial class Texture2D : Texture { }
    public partial class RenderTexture : Texture { }
    public partial class Sprite : Object { }
    public partial class Material : Object { }
    public partial class Shader : Object { }
    public partial class Mesh : Object { }
    public partial class AudioClip : Object { }
    public partial class AnimationClip : Object { }
    public partial class RuntimeAnimatorController : Object { }
    public partial class Renderer : Component { }
    public partial class Collider : Component { }
    public partial class Camera : Behaviour { }
}
