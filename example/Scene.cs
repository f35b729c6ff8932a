// Stands in for the engine's scene and player: builds the scene that the scripts' fields imply,
// plays its frames and delivers the button and input events, one typed line at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the made objects by name so that typed lines can reach them, and a snapshot of the screen
/// so that each line prints only what changed.
/// </summary>
public class Scene
{
    /// <summary>
    /// Seconds per played frame: wait 1 plays about 50 frames, and each frame also sleeps this long
    /// in real time.
    /// </summary>
    const float frame_time = 0.02f;

    /// <summary>
    /// Fields that point at one shared object, by that object's name.
    /// </summary>
    static readonly Dictionary<string, string> shared_fields = new Dictionary<string, string>
    {
        { "table_load", "loading" }, { "load_raw_image", "loading" }, { "loadraw", "loading" },
        { "table_information", "information" }, { "loadrawinfo", "information" }, { "sub_load_raw_image", "information" },
        { "text_information", "information_text" }, { "loadrawtext", "information_text" },
        { "table_log_logcreate", "login" }, { "table_crypto_mining", "main" },
    };

    readonly Dictionary<string, object> shared = new Dictionary<string, object>();
    /// <summary>
    /// Every made object in creation order. It is a list so that duplicate names are kept: deliver
    /// and describe take the first match, and look walks this order.
    /// </summary>
    readonly List<KeyValuePair<string, object>> named = new List<KeyValuePair<string, object>>();
    readonly Dictionary<string, MonoBehaviour> components = new Dictionary<string, MonoBehaviour>();
    readonly Dictionary<Texture2D, string> texture_names = new Dictionary<Texture2D, string>();
    /// <summary>
    /// The last screen snapshot. play_line compares it with the next one by index, which holds
    /// because objects are made only while the scene is built, so look returns the same lines in
    /// the same order each time.
    /// </summary>
    List<string> shown;

    /// <summary>
    /// The order matters. Engine.clear drops the behaviours of an earlier scene, and the shared
    /// objects are made before fill looks them up. Every holder is made before any component is
    /// filled, since table_log_logcreate and table_crypto_mining need login and main. The first
    /// snapshot is taken last, so the first line prints only changes.
    /// </summary>
    public Scene()
    {
        Engine.clear();
        // A fresh load of the scripts, so that their static state starts anew, as on entering play.
        Assembly scripts = new AssemblyLoadContext("scene").LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "Assembly-CSharp.dll"));
        make(typeof(GameObject), "loading", false);
        make(typeof(GameObject), "information", false);
        // The active flag applies only to GameObjects, so it has no effect on this Text.
        make(typeof(Text), "information_text", true);
        add(scripts, "login", true, "log_createlog");
        // Holders made inactive get no Start or Update from Engine.frame until a script activates
        // them, while login and tester run from the first frame.
        add(scripts, "main", false, "asicsnode_information", "asicnode_user", "asicnodeoff");
        add(scripts, "deposit", false, "Deposit");
        add(scripts, "withdraw", false, "cash_out");
        add(scripts, "tester", true, "tester");
        foreach (MonoBehaviour component in components.Values)
        {
            fill(component);
        }
        shown = look();
    }

    /// <summary>
    /// Makes one GameObject holding every listed script. Components are keyed by class name, so a
    /// later class with the same name replaces the earlier entry.
    /// </summary>
    void add(Assembly scripts, string name, bool active, params string[] classes)
    {
        GameObject holder = (GameObject)make(typeof(GameObject), name, active);
        foreach (string class_name in classes)
        {
            components[class_name] = holder.AddComponent(scripts.GetType(class_name));
        }
    }

    /// <summary>
    /// Builds one object of the field's type, registers it in shared when its name is a shared
    /// object's name, and always adds it to named.
    /// </summary>
    object make(Type type, string name, bool active)
    {
        object made;
        if (type == typeof(GameObject))
        {
            made = new GameObject(name) { active = active };
        }
        else if (type == typeof(Texture2D))
        {
            // A blank placeholder for the art.
            made = new Texture2D(64, 64);
            texture_names[(Texture2D)made] = name;
        }
        else
        {
            made = Activator.CreateInstance(type);
        }
        if (shared_fields.ContainsValue(name))
        {
            shared[name] = made;
        }
        named.Add(new KeyValuePair<string, object>(name, made));
        return made;
    }

    // Fills the [SerializeField] fields, as the engine does when it loads a scene; their objects
    // start hidden until a script shows them.
    void fill(MonoBehaviour component)
    {
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (field.GetCustomAttribute<SerializeField>() == null)
            {
                continue;
            }
            if (field.FieldType.IsArray)
            {
                // Every array gets ten elements named after the field: a field rows gives rows[0]
                // to rows[9], each made inactive like the other placeholders.
                Array array = Array.CreateInstance(field.FieldType.GetElementType(), 10);
                for (int i = 0; i < array.Length; i++)
                {
                    array.SetValue(make(field.FieldType.GetElementType(), field.Name + "[" + i + "]", false), i);
                }
                field.SetValue(component, array);
            }
            else if (shared_fields.TryGetValue(field.Name, out string name))
            {
                // Throws if the shared object was not made before filling, which is why the
                // constructor makes every holder first.
                field.SetValue(component, shared[name]);
            }
            else
            {
                field.SetValue(component, make(field.FieldType, field.Name, false));
            }
        }
    }

    /// <summary>
    /// Plays one typed line and returns what it printed: its own answer, the engine's log and what
    /// the screen shows that changed.
    /// </summary>
    public string play_line(string line)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            // The line splits into at most three parts, so the argument keeps its spaces: login
            // SetName A B gives login, SetName and "A B".
            string[] words = line.Trim().Split(' ', 3);
            float seconds = 0;
            if (words[0] == "wait")
            {
                // A missing or bad number leaves seconds at 0, so no frames play beyond the
                // settling below. wait 0.05 plays frames at 0, 0.02 and 0.04, three in all.
                if (words.Length < 2 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                {
                    Console.WriteLine("wait takes a number of seconds.");
                }
                for (float played = 0; played < seconds; played += frame_time)
                {
                    frame();
                }
            }
            else if (words[0] == "inspect" && words.Length > 1)
            {
                inspect(words[1]);
            }
            else if (words[0].Length > 0)
            {
                deliver(words[0], words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : null);
            }
            // Settling after every line, including a blank one, lets the requests it started
            // answer before the screen is compared.
            settle();
            List<string> now = look();
            for (int i = 0; i < now.Count; i++)
            {
                if (now[i] != shown[i])
                {
                    Console.WriteLine(now[i]);
                }
            }
            shown = now;
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>
    /// The real sleep gives HTTP requests running on other threads time to answer between frames.
    /// </summary>
    void frame()
    {
        Engine.frame(frame_time);
        Thread.Sleep((int)(frame_time * 1000));
    }

    // Plays frames until every request started has answered and two frames have passed quietly.
    void settle()
    {
        // Needs two quiet frames in a row, so it always plays at least two; busy for three frames
        // and then idle gives five. A coroutine that keeps yielding keeps busy true, so this loop
        // lasts until that coroutine ends.
        int quiet = 0;
        while (quiet < 2)
        {
            frame();
            quiet = Engine.busy ? 0 : quiet + 1;
        }
    }

    // Calls a public method as a button or an input field's event does.
    void deliver(string target_name, string method_name, string argument)
    {
        // A component name wins over a GameObject of the same name. Otherwise the first GameObject
        // with that name in named is used, so loading SetActive true reaches the shared loading
        // object.
        object target = components.ContainsKey(target_name) ? components[target_name] : null;
        foreach (KeyValuePair<string, object> entry in named)
        {
            if (target == null && entry.Key == target_name && entry.Value is GameObject)
            {
                target = entry.Value;
            }
        }
        if (target == null)
        {
            Console.WriteLine("There is no object or component named " + target_name + ".");
            return;
        }
        MethodInfo method = target.GetType().GetMethod(method_name, BindingFlags.Instance | BindingFlags.Public);
        // Only public instance methods with zero or one parameter can be called.
        if (method == null || method.GetParameters().Length > 1)
        {
            Console.WriteLine(target_name + " has no method " + method_name + ".");
            return;
        }
        object[] arguments = null;
        if (method.GetParameters().Length == 1)
        {
            try
            {
                // The text is converted to the parameter type with the invariant culture. A
                // missing argument becomes an empty string, which suits a string parameter but
                // fails for numbers, and the failure reports the type.
                arguments = new object[] { Convert.ChangeType(argument ?? "", method.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
            }
            catch (Exception)
            {
                Console.WriteLine(method_name + " takes an argument of type " + method.GetParameters()[0].ParameterType.Name + ", not \"" + argument + "\".");
                return;
            }
        }
        try
        {
            method.Invoke(target, arguments);
        }
        catch (TargetInvocationException exception)
        {
            // Exceptions thrown inside the script are unwrapped and logged as the engine logs
            // them, so they show in this line's output.
            UnityEngine.Debug.LogException(exception.InnerException);
        }
    }

    // Prints a component's fields and their values, as the editor's inspector does.
    void inspect(string component_name)
    {
        if (!components.ContainsKey(component_name))
        {
            Console.WriteLine("There is no component named " + component_name + ".");
            return;
        }
        MonoBehaviour component = components[component_name];
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
            Console.WriteLine(component_name + "." + field.Name + " = " + describe(field.GetValue(component)));
        }
    }

    string describe(object value)
    {
        foreach (KeyValuePair<string, object> entry in named)
        {
            // Uses reference equality, so a made object prints by its name; boxed numbers never
            // match and fall through.
            if (entry.Value == value && value != null)
            {
                return entry.Key;
            }
        }
        if (value is string)
        {
            return "\"" + value + "\"";
        }
        if (value is IEnumerable values)
        {
            List<string> parts = new List<string>();
            foreach (object part in values)
            {
                parts.Add(describe(part));
            }
            return "[" + string.Join(", ", parts) + "]";
        }
        return value == null ? "null" : value.ToString();
    }

    // What the screen shows, one line for each thing that can change.
    List<string> look()
    {
        List<string> lines = new List<string>();
        // Only GameObjects, Text, TextMeshProUGUI and RawImage give lines; other made objects do
        // not show.
        foreach (KeyValuePair<string, object> entry in named)
        {
            if (entry.Value is GameObject shown_object)
            {
                lines.Add(entry.Key + ": active " + shown_object.active);
            }
            else if (entry.Value is Text text)
            {
                lines.Add(entry.Key + ": \"" + text.text + "\"");
                lines.Add(entry.Key + ": colour " + text.color);
            }
            else if (entry.Value is TextMeshProUGUI text_mesh)
            {
                lines.Add(entry.Key + ": \"" + text_mesh.text + "\"");
            }
            else if (entry.Value is RawImage image)
            {
                lines.Add(entry.Key + ": texture " + texture(image.texture));
            }
        }
        lines.Add("clipboard: \"" + GUIUtility.systemCopyBuffer + "\"");
        return lines;
    }

    string texture(Texture2D shown_texture)
    {
        if (shown_texture == null)
        {
            return "none";
        }
        if (!texture_names.ContainsKey(shown_texture))
        {
            // A texture not made for a field, such as one a script loads, is numbered by the count
            // at first sight, so with ten placeholders the first is image10.
            texture_names[shown_texture] = "image" + texture_names.Count;
        }
        return texture_names[shown_texture] + " " + shown_texture.width + "x" + shown_texture.height;
    }
}
