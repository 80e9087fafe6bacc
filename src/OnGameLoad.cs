/*
 * Before the first scene loads, starts Unity Gaming Services with the "production" environment;
 * since it is async void, scene loading does not wait for it to finish.
 */
using UnityEngine;
using System;
using Unity.Services.Core.Environments;

public class OnGameLoad
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static async void OnBeforeSceneLoadRuntimeMethod()
    {
        var options = new Unity.Services.Core.InitializationOptions();
        options.SetEnvironmentName("production");
        await Unity.Services.Core.UnityServices.InitializeAsync(options);
    }
}
