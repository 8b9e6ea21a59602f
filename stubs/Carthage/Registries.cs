// Stand-in for the Carthage engine, which is not to be had: its registries of screens,
// console commands, cell components and component generators.
using System;
using System.Collections.Generic;
using System.Linq;
using Carthage.Screens;
using Carthage.World;

namespace Carthage.Registries
{
    public static class ScreenRegistry
    {
        static readonly Dictionary<string, MenuScreen> screens = new Dictionary<string, MenuScreen>();

        /// <summary>Registers a screen under its name and creates it.</summary>
        public static void Add(MenuScreen screen)
        {
            screens[screen.name] = screen;
            screen.CreateScreen();
            screen.ContentLoaded();
        }

        public static MenuScreen Get(string name)
        {
            return screens[name];
        }
    }

    public static class CommandRegistry
    {
        static readonly Dictionary<string, Action<string[]>> commands = new Dictionary<string, Action<string[]>>();

        public static void Add(string name, Action<string[]> handler)
        {
            commands[name] = handler;
        }

        /// <summary>Runs the command named by the line's first word, with all its words.</summary>
        public static void Run(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            Action<string[]> handler;
            if (commands.TryGetValue(words[0], out handler))
                handler(words);
            else
                ConsoleScreen.outputStream.WriteLine("Unknown command: " + words[0]);
        }
    }

    /// <summary>The prototypes that generated cells clone, by identifier.</summary>
    public static class CellComponentRegistry
    {
        static readonly Dictionary<string, CellComponent> components = new Dictionary<string, CellComponent>();

        public static void Add(CellComponent component)
        {
            components[component.identifier] = component;
        }

        public static CellComponent Create(string identifier)
        {
            return components[identifier].Clone();
        }
    }

    /// <summary>The generators, asked in registration order for every new cell.</summary>
    public static class ComponentGeneratorRegistry
    {
        static readonly List<ComponentGenerator> generators = new List<ComponentGenerator>();

        public static void Add(ComponentGenerator generator)
        {
            generators.RemoveAll(g => g.identifier == generator.identifier);
            generators.Add(generator);
        }

        public static ComponentGenerator[] All
        {
            get { return generators.ToArray(); }
        }
    }
}
