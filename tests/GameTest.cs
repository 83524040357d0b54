using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Host;
using UnityEngine;
using Water;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Water.Tests
{
    /// <summary>
    /// Starts the game as the host does, in a fresh data folder, with the engine and every static
    /// of the game and its stand-ins back at their start values, and keeps what it logs.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string Data = Directory.CreateTempSubdirectory("water-test").FullName;
        readonly StringWriter log = new StringWriter();
        readonly TextWriter console = Console.Out;

        protected GameTest()
        {
            Console.SetOut(log);
            Start();
        }

        protected string Log => log.ToString();

        protected static AppController App => AppController.Instance;

        /// <summary>
        /// A new start of the program on the same data folder: a save left there loads.
        /// </summary>
        protected void Start(bool forceGdpr = false)
        {
            Runner.Reset();
            foreach (var type in typeof(AppController).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            {
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral && !f.IsInitOnly))
                {
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
                if (type.TypeInitializer != null)
                {
                    // Reflection does not run a type initializer twice; a call from emitted code does.
                    var again = new DynamicMethod("again", null, Type.EmptyTypes, type.Module, true);
                    again.GetILGenerator().Emit(OpCodes.Call, type.TypeInitializer);
                    again.GetILGenerator().Emit(OpCodes.Ret);
                    again.Invoke(null, null);
                }
            }
            UnityEngine.Random.InitState(7);
            Game.Start(Data, forceGdpr);
            Run("wait 1");
        }

        /// <summary>
        /// Runs host commands and returns what they report.
        /// </summary>
        protected string Run(params string[] commands)
        {
            return string.Join("\n", commands.Select(Game.Execute));
        }

        /// <summary>
        /// Opens level N of the main class from the menu and waits for it to be ready.
        /// </summary>
        protected void Play(long level)
        {
            App.ChooseLevel(level);
            Run("click MainController.LoadGame", "wait 1");
        }

        public void Dispose()
        {
            Console.SetOut(console);
            Runner.Reset();
            Directory.Delete(Data, true);
        }
    }
}
