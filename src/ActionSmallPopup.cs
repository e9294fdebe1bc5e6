/*
 * Fills a popup's title, button label and description, rewriting <red> and </red> into TextMeshPro
 * colour tags, and makes the action button run the optional callback and then close the popup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using JetBrains.Annotations;

public class ActionSmallPopup : Popup {
	[SerializeField] protected Button _ActionButton;
	[SerializeField] private TextMeshProUGUI _title;
	[SerializeField] private TextMeshProUGUI _actionButtonTitle;
	[SerializeField] private TextMeshProUGUI _description;

	public void Initialize(string title, string actionButtonTitle, string description, [CanBeNull] UnityEngine.Events.UnityAction<object, object> onConfirmAction) {
		_title.text = title;
		_actionButtonTitle.text = actionButtonTitle;
		
		// Convert custom color tags to hex colors for TextMeshPro compatibility
		_description.text = description
			.Replace("<red>", "<color=#E05555>")
			.Replace("</red>", "</color>");
		// Close popup
		_ActionButton.onClick.AddListener(() => {
			// Both arguments are always null; with no callback the button still closes the popup.
			onConfirmAction?.Invoke(null, null);
			Close();
		});

		base.Initialize();
	}
}
