// Stand-in for the Unity engine: Debug, Application, Screen, QualitySettings, JsonUtility, the
// inspector attributes, and the types that keep the namespaces src only imports in existence.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Writes to the console (stdout).
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        /// <summary>
        /// The folder named by GAME_DATA_PATH, read on each access, else card-game in the temp
        /// folder; made when missing.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "card-game");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// The version, in three parts, of the loaded assembly named Game.
        /// </summary>
        public static string version =>
            AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == "Game").GetName().Version.ToString(3);

        public static int targetFrameRate { get; set; } = -1;
    }

    public enum ScreenOrientation { Portrait = 1, LandscapeLeft = 3, AutoRotation = 5 }

    public static class Screen
    {
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.AutoRotation;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    /// <summary>
    /// Newtonsoft.Json over the fields the engine serializes: public ones and [SerializeField]. A
    /// read value replaces the field's initial one, lists included.
    /// </summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, settings);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);

        private class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                objectType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)))
                    .Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    /// <summary>
    /// Only imported (using static) by src.
    /// </summary>
    public sealed class GraphicsBuffer { }
}

// Namespaces that src only imports; each holds one member-less engine type so that it exists.
namespace UnityEngine.Video
{
    public sealed class VideoPlayer { }
}

namespace Unity.Collections
{
    public enum Allocator { }
}

namespace Unity.VisualScripting
{
    public sealed class ScriptMachine { }
}

namespace DG.Tweening
{
    public static class DOTween { }
}

namespace AOT
{
    public sealed class MonoPInvokeCallbackAttribute : Attribute { }
}
