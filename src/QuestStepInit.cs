/*
 * Pairs a step description with its preparation settings.
 */
using System;
using UnityEngine;

[System.Serializable]
public class QuestStepInit
{
   public string stepDescription;
   public QuestStepPrep preparation;
}
