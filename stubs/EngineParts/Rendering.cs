// Stand-in for the game engine's rendering assets and components (Mesh, MeshFilter, Renderer, MeshRenderer, Material, Shader, Sprite): data only, nothing is drawn.
namespace UnityEngine {
public class Mesh : Object {
    public Bounds bounds { get; set; }
}

public class MeshFilter : Component {
    [field: SerializeField] public Mesh sharedMesh { get; set; }
}

public class Renderer : Component {
    [field: SerializeField] public Material[] sharedMaterials { get; set; } = new Material[0];
}

public class MeshRenderer : Renderer { }

public class Shader : Object {
    // Every shader name is found.
    public static Shader Find(string name) => new Shader { name = name };
}

public class Material : Object {
    public Material(Shader shader) { name = shader != null ? shader.name : ""; }
}

public class Sprite : Object {
    Sprite() { }
    // Stand-in's own: a named sprite (the engine makes sprites from textures).
    public static Sprite Create(string name) => new Sprite { name = name };
}
}
