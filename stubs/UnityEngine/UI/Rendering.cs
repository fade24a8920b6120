// Stand-in for UnityEngine.Material, Shader, Texture, Sprite and SpriteRenderer (Unity engine, kept beside the UI stand-ins): property values and colours only. Plain stand-in, not the product; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<int, float> Floats = new Dictionary<int, float>();
        readonly Dictionary<int, Texture> Textures = new Dictionary<int, Texture>();

        /// <summary>Stand-in only: Unity makes materials from a shader or an asset; the host makes them directly.</summary>
        public Material()
        {
        }

        public void SetFloat(int nameID, float value) => Floats[nameID] = value;

        public void SetTexture(int nameID, Texture value) => Textures[nameID] = value;

        /// <summary>Stand-in only (Unity has it, src does not call it): reads back what SetFloat gave, 0 if never set.</summary>
        public float GetFloat(int nameID) => Floats.TryGetValue(nameID, out var value) ? value : 0f;

        internal Material Clone()
        {
            var clone = new Material { name = name + "(Clone)" };
            foreach (var pair in Floats)
            {
                clone.Floats[pair.Key] = pair.Value;
            }
            foreach (var pair in Textures)
            {
                clone.Textures[pair.Key] = pair.Value;
            }
            return clone;
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> PropertyIds = new Dictionary<string, int>();

        Shader()
        {
        }

        /// <summary>
        /// IDs here count up from 1 in order of first request, which Unity does not promise; rely
        /// only on one name giving one ID.
        /// </summary>
        public static int PropertyToID(string name)
        {
            lock (PropertyIds)
            {
                if (!PropertyIds.TryGetValue(name, out var id))
                {
                    id = PropertyIds.Count + 1;
                    PropertyIds[name] = id;
                }
                return id;
            }
        }
    }

    public class Texture : Object
    {
    }

    public sealed class Sprite : Object
    {
    }

    public sealed class SpriteRenderer : Component
    {
        [SerializeField] Color m_Color = Color.white;

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }
    }
}
