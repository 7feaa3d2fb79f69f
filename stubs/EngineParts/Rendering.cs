// Stand-in for the game engine's rendering assets and components (Mesh, MeshFilter, Renderer, MeshRenderer, Material, Shader, Sprite): data only, nothing is drawn.
namespace UnityEngine {
public class Mesh : Object {
    public Bounds bounds { get; set; }
}

public class MeshFilter : Component {
    [field: SerializeField] public Mesh sharedMesh { get; set; }
    // As in the engine, the first read of mesh gives this filter its own copy.
    public Mesh mesh {
        get { if (sharedMesh != null && !own) { sharedMesh = new Mesh { name = sharedMesh.name + " Instance", bounds = sharedMesh.bounds }; own = true; } return sharedMesh; }
        set { sharedMesh = value; own = true; }
    }
    bool own;
}

public class Renderer : Component {
    [field: SerializeField] public bool enabled { get; set; } = true;
    [field: SerializeField] public Material[] sharedMaterials { get; set; } = new Material[0];
    public Material sharedMaterial {
        get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
        set => sharedMaterials = new[] { value };
    }
    // As in the engine, the first read of material(s) gives this renderer its own copies.
    public Material material { get => materials.Length > 0 ? materials[0] : null; set => sharedMaterial = value; }
    public Material[] materials {
        get { if (!own) { sharedMaterials = System.Array.ConvertAll(sharedMaterials, m => m != null ? new Material(m) : null); own = true; } return sharedMaterials; }
        set { sharedMaterials = value; own = true; }
    }
    bool own;
}

public class MeshRenderer : Renderer { }

public class Shader : Object {
    // Every shader name is found.
    public static Shader Find(string name) => new Shader { name = name };
}

public class Material : Object {
    public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
    public Material(Material source) { shader = source.shader; color = source.color; name = source.name; }
    public Shader shader { get; set; }
    public Color color { get; set; } = Color.white;
}

public class Sprite : Object {
    Sprite() { }
    // Stand-in's own: a named sprite (the engine makes sprites from textures).
    public static Sprite Create(string name) => new Sprite { name = name };
}
}
