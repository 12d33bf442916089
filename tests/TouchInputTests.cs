using Rendavio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WelroLor;
using Xunit;
using static WelroLorAFScaffold;

/// <summary>
/// Touches fed to the frames reach the hero's input mode through the control manager, which the game's
/// entities manager ticks first in each of its updates; a mouse click fed reaches the scripts that read it.
/// </summary>
public class TouchInputTests
{
    /// <summary>The player's own hero in the dungeon scene, whose Awake registers its input mode with the control manager.</summary>
    static ControlManager Controls(out GamePlayer hero)
    {
        ControlManager controls = Singleton<ControlManager>.Instance;
        controls.Initialize();
        new GameObject("Game").AddComponent<MightyBaseGame>();
        hero = Hero<HumanGamePlayer>();
        return controls;
    }

    /// <summary>A finger pressed, then held still on the following frames for the given seconds.</summary>
    static void PressAndHold(ControlManager controls, Vector2 position, float seconds)
    {
        Input.FeedTouch(0, position, TouchPhase.Began);
        PlayerLoop.RunFrame();
        controls.ManualUpdate();
        for (float start = Time.realtimeSinceStartup; Time.realtimeSinceStartup - start < seconds;)
        {
            Input.FeedTouch(0, position, TouchPhase.Stationary);
            PlayerLoop.RunFrame();
            controls.ManualUpdate();
        }
    }

    static ActionType RequestedAction(GamePlayer hero)
    {
        return TestSetup.Get<ActionParams>(hero, "m_bufferedParams").m_actionType;
    }

    [Fact]
    public void AFingerHeldStillOnTheGroundMakesTheHeroAttack()
    {
        TestSetup.FreshPlayer();
        ControlManager controls = Controls(out GamePlayer hero);

        PressAndHold(controls, new Vector2(400f, 300f), 0.2f);
        Assert.Equal(ActionType.None, RequestedAction(hero));

        PressAndHold(controls, new Vector2(400f, 300f), 0.5f);
        // Its spawn not done yet, the hero keeps the attack for when it can act.
        Assert.Equal(ActionType.Attack, RequestedAction(hero));
    }

    [Fact]
    public void ASwipeRollsTheHeroThroughItsRollActionShippedInResources()
    {
        TestSetup.FreshPlayer();
        Set(EntitiesBoot.Start(), "m_gamePlayerCommonAfflictionLiabilities", new AfflictionLiabilitiesComponent());
        ControlManager controls = Controls(out GamePlayer hero);
        // The hero model's controller, as its prefab carries it: a roll state reporting its time to the hero.
        var controller = new RuntimeAnimatorController();
        controller.states.Add(new RuntimeAnimatorController.State { name = "Idle" });
        var roll = new RuntimeAnimatorController.State { name = "Roll" };
        roll.behaviours.Add(Set(ScriptableObject.CreateInstance<SetNormalizedTime>(), "m_stateName", "Roll"));
        controller.states.Add(roll);
        controller.transitions.Add(new RuntimeAnimatorController.Transition { to = "Roll", trigger = "Roll" });
        hero.GetComponentInChildren<Animator>().runtimeAnimatorController = controller;
        // The dungeon scene's hero effects, then the hero set up as the entities manager does (no gear: its health given).
        var vfx = new GameObject("InGameVFX");
        vfx.SetActive(false);
        var teleports = vfx.AddComponent<InGameVFX>();
        foreach (string teleport in new[] { "m_heroTeleportIn", "m_heroTeleportOut" })
            Set(teleports, teleport, new GameObject(teleport, typeof(ComposedVfx)));
        vfx.SetActive(true);
        hero.PlayerInfo = new WelroLorPlayerInfo(new Gear[0]);
        hero.Initialize();
        hero.CurrentStats.HP = 500f;
        Vector3 from = hero.transform.position;

        // A quick flick to the right of the screen.
        foreach (var (x, phase) in new[] { (300f, TouchPhase.Began), (500f, TouchPhase.Moved), (700f, TouchPhase.Ended) })
        {
            Input.FeedTouch(0, new Vector2(x, 300f), phase);
            PlayerLoop.RunFrame();
            controls.ManualUpdate();
            hero.ManualUpdate();
        }
        Assert.Same(hero.RollAction, TestSetup.Get<MightyCharacterAction>(hero, "m_currentAction"));
        // The roll state reports its time to the action (its effect's VFX data too) while the hero moves.
        RunFor(0.5f, hero.ManualUpdate);

        Assert.True(Vector3.Distance(from, hero.transform.position) > 2f);
    }

    [Fact]
    public void ATouchThatStartsOnTheInterfaceDoesNotReachTheHero()
    {
        TestSetup.FreshPlayer();
        ControlManager controls = Controls(out GamePlayer hero);
        new GameObject("EventSystem").AddComponent<EventSystem>();
        var canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<GraphicRaycaster>();
        canvas.transform.position = new Vector3(400f, 300f, 0f);
        var button = new GameObject("Button");
        button.transform.SetParent(canvas.transform, false);
        button.AddComponent<Image>();

        PressAndHold(controls, new Vector2(410f, 290f), 0.5f);
        Assert.Equal(ActionType.None, RequestedAction(hero));

        PressAndHold(controls, new Vector2(100f, 100f), 0.5f);
        Assert.Equal(ActionType.Attack, RequestedAction(hero));
    }

    [Fact]
    public void AClickOnTheGroundSendsTheNavigationTestCharacterThere()
    {
        TestSetup.FreshPlayer();
        var camera = new GameObject("Camera").AddComponent<Camera>();
        camera.transform.position = new Vector3(0f, 10f, -10f);
        camera.transform.rotation = Quaternion.LookRotation(new Vector3(0f, -10f, 10f));
        var character = new GameObject("Character");
        character.transform.position = new Vector3(8f, 0f, 0f);
        character.AddComponent<UnityEngine.AI.NavMeshAgent>();
        character.AddComponent<NavTestings.FakeAiCharacterWithTouch>();
        RunFor(1f, () => { });
        Assert.Equal(new Vector3(8f, 0f, 0f), character.transform.position);

        Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        Input.FeedMouseButtonDown(0);
        RunFor(3f, () => { });

        // It walks to the clicked point, about the ground under the screen's centre, and stops two units short.
        Assert.InRange(character.transform.position.x, 1.5f, 2.5f);
        Assert.InRange(character.transform.position.z, -0.5f, 0.5f);
    }
}
