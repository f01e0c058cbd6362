// Stand-in for the Unity engine's TextMeshPro package (no rendering): texts, dropdown and input field as plain state.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] string m_text = "";
		[SerializeField] float m_fontSize = 36;

		public virtual string text { get => m_text; set => m_text = value ?? ""; }
		public float fontSize { get => m_fontSize; set => m_fontSize = value; }

		/// <summary>Height of the text's lines, about 1.2 font sizes each.</summary>
		public virtual float preferredHeight => Math.Max(1, m_text.Split('\n').Length) * m_fontSize * 1.2f;
	}

	public class TextMeshPro : TMP_Text { }

	public class TextMeshProUGUI : TMP_Text { }

	public class TMP_Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] string m_Text;
			public OptionData() { }
			public string text { get => m_Text; set => m_Text = value; }
		}

		public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] int m_Value;
		DropdownEvent m_OnValueChanged = new DropdownEvent();

		public List<OptionData> options { get => m_Options; set => m_Options = value; }
		public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		/// <summary>
		/// Unlike the TextMeshPro dropdown, which clamps a new value to the options' range and
		/// ignores it when there are no options, this stub stores any number.
		/// </summary>
		public int value
		{
			get => m_Value;
			set
			{
				if (m_Value == value) return;
				m_Value = value;
				m_OnValueChanged.Invoke(value);
			}
		}

		public void SetValueWithoutNotify(int input) => m_Value = input;
	}

	public class TMP_InputField : Selectable
	{
		[SerializeField] string m_Text = "";

		public string text { get => m_Text; set => m_Text = value ?? ""; }
	}
}
