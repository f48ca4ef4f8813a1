// Stand-in for the Unity engine: Shader (found by name) and Material (a shader and its main texture; nothing is drawn).
namespace UnityEngine
{
    public class Shader : Object
    {
        // Every shader name is known here: the stand-in draws nothing.
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
    }
}
