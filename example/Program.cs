using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The start. Builds the scene for the cut named by the arguments ("Window Cut", the default, or
/// "Box Cut"), then calls Main's public methods as the outside application does, one a line from
/// standard input ("setCurrentTarget A", "setActiveViewpoint 1", ...), and after each call prints
/// every geometry's triangle count.
/// </summary>
public static class Program {

    public static void Main(string[] args) {
        string cutName = args.Length > 0 ? string.Join(" ", args) : "Window Cut";
        global::Main main = Scene.Build(cutName);

        string line;
        while ((line = Console.ReadLine()) != null) {
            string[] words = line.Trim().Split(new[] { ' ' }, 2);
            if (words[0] == "") continue;
            try {
                Call(main, words[0], words.Length > 1 ? words[1] : "");
            } catch (Exception e) {
                // Unity logs an exception from a call and goes on.
                Console.Error.WriteLine((e is TargetInvocationException ? e.InnerException : e).ToString());
            }
            foreach (GameObject geometry in Scene.Geometries) {
                Console.WriteLine(geometry.name + ": " + geometry.GetComponent<MeshFilter>().mesh.triangles.Length / 3 + " triangles");
            }
        }
    }

    static void Call(global::Main main, string methodName, string argument) {
        MethodInfo method = typeof(global::Main).GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public);
        if (method == null) throw new ArgumentException("Main has no public method " + methodName);
        object[] parameters = method.GetParameters()
            .Select(p => Convert.ChangeType(argument, p.ParameterType))
            .ToArray();
        method.Invoke(main, parameters);
    }
}
