using Rendavio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WelroLor;
using Xunit;
using static HeroScaffold;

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
