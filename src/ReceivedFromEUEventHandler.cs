namespace PSE
{
    /// <summary>
    /// ExtraUtilityから「表示色変更」などを受信した際に発生するイベントのハンドラを表します
    /// </summary>
    /// <param name="sender">イベントの発生源</param>
    /// <param name="e">イベント引数</param>
    public delegate void ReceivedFromEUEventHandler(object sender, ReceivedEventFromEUArgs e);
}
