/*
 * Checks library parts on their own: the first-instance rule of Singleton, CharacterLogic spawning
 * a prefab chosen by its type, and the JSON test routine of PlayerData. Each test resets state
 * through Play and steps the engine with EngineHost.Step so component lifecycle code runs.
 */
using InputSamples;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The small library parts that callers use.</summary>
    public class PartsTests
    {
        /// <summary>
        /// An empty subclass, so only the base Singleton behaviour is exercised.
        /// </summary>
        class Solo : Singleton<Solo> { }

        [Fact]
        public void SingletonKeepsTheFirstAndDestroysASecond()
        {
            Play.EmptyScene();
            var first = new GameObject("A").AddComponent<Solo>();
            var second = new GameObject("B").AddComponent<Solo>();
            // After one step, the first instance is kept and the second's GameObject is destroyed.
            // Unity's overloaded == reports a destroyed object as null.
            EngineHost.Step();
            Assert.Same(first, Solo.Instance);
            Assert.True(second.gameObject == null);
            // Once the kept instance is destroyed, TryGetInstance finds none.
            Object.Destroy(first.gameObject);
            EngineHost.Step();
            Assert.False(Solo.TryGetInstance(out _));
        }

        [Fact]
        public void CharacterLogicSpawnsThePrefabOfItsType()
        {
            Play.EmptyScene();
            var prefabs = new[] { EngineHost.Prefab(new GameObject("Bing")), EngineHost.Prefab(new GameObject("Pao")) };
            var host = new GameObject("Character");
            // The host stays inactive while the private CharacterPref array is set by reflection,
            // so the prefabs are in place before its lifecycle code runs.
            host.SetActive(false);
            var logic = host.AddComponent<CharacterLogic>();
            typeof(CharacterLogic).GetField("CharacterPref", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(logic, prefabs);
            // Type 1 selects prefabs[1], so the spawned child is the "Pao" clone.
            logic.CharacterType = 1;
            // The clone copies the component with its two-entry prefab array. Type 2 is past the
            // array's end and spawns no child.
            var beyond = Object.Instantiate(host);
            beyond.GetComponent<CharacterLogic>().CharacterType = 2;
            host.SetActive(true);
            beyond.SetActive(true);
            EngineHost.Step();
            Assert.Equal("Pao(Clone)", host.transform.GetChild(0).name);
            Assert.Equal(0, beyond.transform.childCount);
        }

        [Fact]
        public void PlayerDataToolArraysSurviveTheJsonRoundTrip()
        {
            Play.ResetGame();
            // ResetGame redirects Console into Play.Log, which is where TestFunc's output is
            // checked.
            PlayerData.TestFunc();
            Assert.Contains("2:1", Play.Log);
        }
    }
}
