/*
 * Fills a popup's title and description, rewriting <red> tags into TextMeshPro colour tags, and
 * adds the optional callback to the _CloseButton from Popup before the base set-up runs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using JetBrains.Annotations;

public class GenericPopup : Popup {
	[SerializeField] private TextMeshProUGUI _title;
	[SerializeField] private TextMeshProUGUI _description;

	public void Initialize(string title, string description, [CanBeNull] UnityEngine.Events.UnityAction<object, object> onConfirmAction = null) {
		_title.text = title;
		
		// Convert custom color tags to hex colors for TextMeshPro compatibility
		_description.text = description
			.Replace("<red>", "<color=#E05555>")
			.Replace("</red>", "</color>");

		// Close popup
		_CloseButton.onClick.AddListener(() => onConfirmAction?.Invoke(null, null));

		base.Initialize();
	}
}
