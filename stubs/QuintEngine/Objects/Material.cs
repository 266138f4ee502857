// Stand-in for the material of the QuintEngine renderer, which is not rebuilt.
namespace QuintEngine.Objects
{
    public class Material
    {
        public string NAME;
        public float[] Ambient = new float[3];
        public float[] Diffuse = new float[3];
        public float[] Specular = new float[3];
        public float Shininess, Ior = 1, Alpha = 1;
        public int Illumination;
        public string texture, textureAmbient, textureSpecular, textureOpacity, textureBump, textureSpecularity;
        public string folderTexPath;
    }
}
