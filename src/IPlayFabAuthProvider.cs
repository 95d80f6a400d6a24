using System;

/// <summary>
/// Signs a device in to the game server and links or unlinks it to the current account. Which
/// device id is used depends on the platform implementing it.
/// </summary>
public interface IPlayFabAuthProvider
{
    void LoginDeviceToPlayFab();
    void LinkDeviceToPlayFabAccount(bool forceLink = false);
    void UnlinkDeviceFromPlayFabAccount(Action callback);
}
