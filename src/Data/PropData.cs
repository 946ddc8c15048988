using AITranslate.Constants;
using System.Collections.Generic;

namespace AITranslate.Data {
    /// <summary>
    /// プロパティデータ格納辞書
    /// </summary>
    public class PropData: Dictionary<string, string> {
        /// <summary>
        /// MainWindow_Left
        /// </summary>
        public const string MainWindow_Left = "MainWindow_Left";
        /// <summary>
        /// MainWindow_Top
        /// </summary>
        public const string MainWindow_Top = "MainWindow_Top";
        /// <summary>
        /// MainWindow_Width
        /// </summary>
        public const string MainWindow_Width = "MainWindow_Width";
        /// <summary>
        /// MainWindow_Height
        /// </summary>
        public const string MainWindow_Height = "MainWindow_Height";
        /// <summary>
        /// MainWindow_State
        /// </summary>
        public const string MainWindow_State = "MainWindow_State";
        /// <summary>
        /// MainWindow_Left初期値
        /// </summary>
        public const double MainWindow_Left_Init = 10.0;
        /// <summary>
        /// MainWindow_Top初期値
        /// </summary>
        public const double MainWindow_Top_Init = 10.0;
        /// <summary>
        /// MainWindow_Width初期値
        /// </summary>
        public const double MainWindow_Width_Init = 720.0;
        /// <summary>
        /// MainWindow_Height初期値
        /// </summary>
        public const double MainWindow_Height_Init = 500.0;
    }
}
