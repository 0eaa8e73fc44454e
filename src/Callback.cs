using FairyGUI;

public delegate void Callback();

public delegate void Callback<T>(T arg);

public delegate void Callback<T1, T2>(T1 arg1, T2 arg2);

/// <summary>
/// An icon's texture has loaded (IconManager, IconObject).
/// </summary>
public delegate void LoadCompleteCallback(NTexture texture);

/// <summary>
/// An icon failed to load, with the reason.
/// </summary>
public delegate void LoadErrorCallback(string error);

/// <summary>
/// HttpRequest read a chunk of bytesRead bytes (not a running total).
/// </summary>
public delegate void ProgressHandler(int bytesRead);

/// <summary>
/// HttpRequest finished its file.
/// </summary>
public delegate void CompleteHandler();

/// <summary>
/// HttpRequest failed, with the reason.
/// </summary>
public delegate void ErrorHandler(string message);
