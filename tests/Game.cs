using System;
using System.IO;
using BepInEx;
using RoR2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChampionsRingCore.Tests
{
    /// <summary>Points the config folder at a temporary folder and loads the plugin once, as
    /// BepInEx does (Awake, then Start). Its hooks and state are static, so tests run one by one.</summary>
    public class GameFixture
    {
        public static readonly string ConfigFolder = Path.Combine(Path.GetTempPath(), "ChampionsRingCore.Tests." + Guid.NewGuid().ToString("N"));

        public GameFixture()
        {
            Paths.ConfigPath = ConfigFolder;
            new GameObject("BepInEx_Manager").AddComponent<ChampionsRingCore>();
            PlayerLoop.Frame();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    /// <summary>The host's part for each test: a clean world, players and a started run.</summary>
    public static class Game
    {
        public static Run NewRun(int players = 2, ulong seed = 1)
        {
            foreach(Transform t in UnityEngine.Object.FindObjectsOfType<Transform>()) {
                if(t && t.parent == null && t.gameObject.name != "BepInEx_Manager") {
                    UnityEngine.Object.Destroy(t.gameObject);
                }
            }
            for(int i = 0; i < players; i++) {
                PlayerCharacterMasterController.CreatePlayer("Player" + (i + 1), new Vector3(i * 3f, 0f, 0f));
            }
            Run run = new Run(seed);
            run.Start();
            return run;
        }

        /// <summary>A new run moved into the arena; returns its null ward's state machine.</summary>
        public static EntityStateMachine NewArena()
        {
            NewRun();
            Run.instance.AdvanceStage("arena");
            return ArenaMissionController.instance.nullWards[0].GetComponentInChildren<EntityStateMachine>();
        }

        public static CharacterMaster Player(int index) => PlayerCharacterMasterController.instances[index].master;
        public static Inventory Items(int index) => Player(index).inventory;

        public static void Tick(int count = 1)
        {
            for(int i = 0; i < count; i++) {
                Run.instance.FixedUpdate();
            }
        }

        public static void Command(string line) => RoR2.Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, line);

        /// <summary>What the action prints.</summary>
        public static string Output(Action action)
        {
            TextWriter previous = System.Console.Out;
            StringWriter writer = new StringWriter();
            System.Console.SetOut(writer);
            try {
                action();
            } finally {
                System.Console.SetOut(previous);
            }
            return writer.ToString();
        }
    }
}
