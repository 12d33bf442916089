/*
 * Pause and revive UI contracts both inherit SetMightyCardList. Each adds an enter notification,
 * and the pause contract also adds an interactable toggle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
	public interface IMightyIngameLootCardContainer
	{
		void SetMightyCardList(List<MightyCard> cards);
	}

	public interface PauseUI : IMightyIngameLootCardContainer
	{
		void NotifyPauseEnter();

		void SetInteractable(bool interactable);
	}

	public interface IReviveUI : IMightyIngameLootCardContainer
	{
		void NotifyReviveEnter();
	}
}
