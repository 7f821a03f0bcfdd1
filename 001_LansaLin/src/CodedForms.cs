/*
 * Defines a popup Form that overrides CreateParams, replacing the style and class style and taking
 * the extended style from its constructor argument.
 */
using System.Windows.Forms;

namespace LansaLin
{
    // 생성 파라미터(스타일, 확장 스타일)를 직접 지정하는 팝업 폼
    internal static class CodedForms
	{
		public class CreateParamForm : Form
		{
			uint myExStyle;

			public CreateParamForm(uint ExStyle)
			{
				this.myExStyle = ExStyle;
			}

			protected override CreateParams CreateParams
			{
				get {
					CreateParams createParams = base.CreateParams;
					createParams.Style = unchecked((int)0x96000000);
					createParams.ExStyle = (int)myExStyle;
					createParams.ClassStyle = 0x00000002 + 0x00000001;
					return createParams;
				}
			}
		}
	}
}
