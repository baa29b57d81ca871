/*
 * User-facing message texts kept as constants. Some texts are pieces: STR_MESSAGE_1_1 and
 * STR_MESSAGE_1_2 open and close a quoted name, and the STR_MESSAGE_4_x lines continue
 * STR_MESSAGE_4. The STR_PSE_MODE_x strings are short display names.
 */
namespace PSE.Properties
{
	/// <summary>
	/// 表示するメッセージ
	/// </summary>
	internal static class PSE
	{
		public const string STR_ERR_MESSAGE1 = "The image file could not be opened.";
		public const string STR_ERR_MESSAGE2 = "This file is not an image that can be developed.";
		public const string STR_ERR_MESSAGE3 = "Images taken with multiple exposure cannot be opened.";
		public const string STR_MESSAGE_11 = "An image is already open. Open the new image in its place?";
		public const string STR_MESSAGE_1_1 = "The picture style \"";
		public const string STR_MESSAGE_1_2 = "\" of this image cannot be edited.";
		public const string STR_MESSAGE_1_3 = "The image is shown with the standard picture style ";
		public const string STR_MESSAGE_1_4 = "and its default settings.";
		/// <summary>
		/// The 31 matches kMaxTextLength in PF2FileParser; ToolPallet.OpenPSFile shows this message
		/// when it rejects a file.
		/// </summary>
		public const string STR_MESSAGE_2 = "The caption or copyright of the style file is longer than 31 characters.";
		public const string STR_MESSAGE_4 = "Restore the last session?";
		public const string STR_MESSAGE_4_1 = "The image and the style file that were saved last are opened again,";
		public const string STR_MESSAGE_4_2 = "with the white balance and digital exposure saved with them.";
		public const string STR_MESSAGE_4_3 = "The image that is open now is replaced.";
		public const string STR_MESSAGE_4_4 = "Edits that are not saved are lost.";
		/// <summary>
		/// ToolPallet shows this text for both failed loads and failed saves of style files.
		/// </summary>
		public const string STR_MESSAGE_8 = "The file could not be opened.";
		public const string STR_MESSAGE_9 = "The style has been changed. Save it before quitting?";
		public const string STR_PSE_MODE_AUTO = "Auto";
		public const string STR_PSE_MODE_MONOCHROME = "Monochrome";
		public const string STR_PSE_MODE_USER1 = "User Def. 1";
		public const string STR_PSE_MODE_USER2 = "User Def. 2";
		public const string STR_PSE_MODE_USER3 = "User Def. 3";
	}
}
