/*
 * Pans the camera it is attached to steadily along X on each variable update; the other lifecycle
 * hooks do nothing.
 */
using System.Numerics;
using Gorgon.Animation;
using Gorgon.Core;
using Gorgon.Graphics.Core;
using Gorgon.Renderers;
using SpacePewPew;
using SpacePewPew.Components.Code;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;

namespace TestApp;

internal class CreateMapCode : CodeBehindComponent
{
    private readonly Camera _camera;

    protected override void OnVariableUpdate(float frameDelta)
    {
        // The step is proportional to the frame time; a frameDelta of 0.016 moves the camera 0.002
        // along X.
        _camera.Transform.LocalPosition += new Vector3(frameDelta * 0.125f, 0, 0);
    }

    protected override void OnInitialize()
    {

    }

    protected override void OnShutdown()
    {
        
    }

    public CreateMapCode(Camera entity, CodeBehindData data)
        : base(entity, data)
    {
        _camera = entity;
    }
}
