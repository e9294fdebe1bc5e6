/*
 * An asset for one occupation that holds the tool it uses and an editable description.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Occupations")]
public class OccupationSO : BaseScriptableObject
{
    [SerializeField] private ToolSO _usedTool;
    [SerializeField, TextArea(6, 10)] private string description;

    public ToolSO GetTool() => _usedTool;
    public string GetDescription() => description;
    public void SetDescription(string newDescription) => description = newDescription;
}
