/*
 * Drives a row of objective buttons on a quest menu. Awake collects every child Button along with
 * its Image. Refresh paints the first three buttons from completion reports and remembers their
 * objectives. A tooltip press looks up the stored objective by the same index and shows its
 * description at that button's position. The shared CanvasGroup switches the whole row between
 * hidden, visible but unclickable, and clickable. Refresh must run before any tooltip press, since
 * the stored objective list stays null until then.
 */
using System;
using System.Collections.Generic;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
  [RequireComponent(typeof(CanvasGroup))]
  public class MenuQuestObjectives : MonoBehaviourExtended
  {
  	#region    Private Fields

  	/// <summary>
  	/// Filled in Awake; m_objectiveImages runs parallel to it, so image i belongs to button i.
  	/// </summary>
  	private Button[] m_ObjectiveButtons;
  	private Image[] m_objectiveImages;
  	private CanvasGroup m_ObjectivesCanvas;

  	private List<StoryObjective> m_objectives;

    #endregion

    #region Public Properties

    public struct QuestObjectiveReport
    {
    	public StoryObjective Objective;
    	public bool IsCompleted;
    }

    public Button[] ObjectiveButtons { get { return m_ObjectiveButtons; } }

    #endregion

    #region    Serialized Unity Inspector Fields

    [SerializeField] private Sprite m_onSprite;
    [SerializeField] private Sprite m_offSprite;

    [SerializeField] private Color m_offColor = Color.white;

    #endregion

    #region    Private Methods
    private void Awake()
    {
    	m_ObjectiveButtons = GetComponentsInChildren<Button>();
    	m_ObjectivesCanvas = GetComponent<CanvasGroup>();
    	
    	m_objectiveImages = new Image[m_ObjectiveButtons.Length];
    	for(int i=0; i<m_ObjectiveButtons.Length; i++)
    	{
    		m_objectiveImages[i] = m_ObjectiveButtons[i].gameObject.GetComponent<Image>();
    	}
    }
    #endregion


    /// <summary>
    /// Alpha 0 with raycasts off hides the row and stops clicks, while DisableButtons keeps the row
    /// visible but unclickable.
    /// </summary>
    public void HideButtons()
	{
    	m_ObjectivesCanvas.alpha = 0;
    	m_ObjectivesCanvas.blocksRaycasts = false;
	}
    
    public void DisableButtons()
    {
    	m_ObjectivesCanvas.alpha = 1f;
    	m_ObjectivesCanvas.blocksRaycasts = false;
    }
    
    public void EnableButtons()
    {
    	m_ObjectivesCanvas.alpha = 1f;
    	m_ObjectivesCanvas.blocksRaycasts = true;
    }
	
    public void Refresh(List<QuestObjectiveReport> questObjectives)
    {
    	// Exactly three reports are read, so the list needs at least three entries and the row at
    	// least three buttons, or the indexing throws.
    	int count = 3;

    	if(m_objectives == null)
    	{
    		m_objectives = new List<StoryObjective>(count);
    	}
    	m_objectives.Clear();

    	for(int i=0; i<count; i++)
    	{
    		RefreshObjectiveButton(i, questObjectives[i].IsCompleted);
    		m_objectives.Add(questObjectives[i].Objective);
    	}
    }

    public void RefreshObjectiveButton(int buttonIndex, bool isCompleted)
	{
    	if(buttonIndex < 0 || buttonIndex >= m_ObjectiveButtons.Length)
    	{
    		throw new Exception("No button for index " + buttonIndex);
    	}

    	// A completed objective gets the on sprite with a white tint; otherwise it gets the off
    	// sprite tinted with the inspector's off color.
    	var sprite = isCompleted ? m_onSprite : m_offSprite;
    	var color = isCompleted ? Color.white : m_offColor;
    	m_objectiveImages[buttonIndex].sprite = sprite;
    	m_objectiveImages[buttonIndex].color = color;
    	m_objectiveImages[buttonIndex].raycastTarget = true;
	}
    
    public void OnObjectiveTooltipPressed(int objectiveIndex)
    {
      SingletonMonoBehaviour<MightyMenuSystem>.Instance.SharedAudio.PlayButtonReleased(false);
      var description = m_objectives[objectiveIndex].m_storyDescription;
      var button = ObjectiveButtons[objectiveIndex];
      var worldPos = button.transform.position;
      SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowTooltip(description, worldPos);
    }
  }
}
