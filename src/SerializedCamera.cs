/*
 * Saves and restores the camera's target position, its height and the shared rotation. The camera
 * target and controller are optional injections and are skipped when absent. On load, the rotation
 * is written to the static CameraRotationSync.rotation and forced onto every CameraRotationSync in
 * the scene, and the enumerator yields once after all of this work.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class SerializedCamera
{
    [InjectOptional]private CameraTarget     cameraTarget = null;
    [InjectOptional]private CameraController cc            = null;

    public Vector3 cameraTargetPos;
    public float   cameraRotation;
    public float   cameraHeight;

    public SerializedCamera Serialize()
    {
        if ( cameraTarget != null!)
        {
            if ( cameraTarget.transform != null!) cameraTargetPos = cameraTarget.transform.position;
        }

        cameraRotation = CameraRotationSync.rotation;

        if ( cc != null!)
        {
            cameraHeight = cc.heighttarget;
        }

        return this;
    }

    public IEnumerator Deserialize()
    {
        if ( cameraTarget != null!)
        {
            // Only the x and z of the saved target position are applied.
            if ( cameraTarget.transform != null!) cameraTarget.Set( cameraTargetPos.x, cameraTargetPos.z );
        }

        if ( cc != null!)
        {
            // height and heighttarget are both set to the same saved value.
            cc.height       = cameraHeight;
            cc.heighttarget = cameraHeight;
            cc.UpdateDoF();
        }

        CameraRotationSync.rotation = cameraRotation;

        var cams = UnityEngine.Object.FindObjectsOfType<CameraRotationSync>();

        if ( cams == null! )
        {
            throw new NullReferenceException("findObjectsOfType");
        }

        foreach ( var c in cams )
        {
            if ( c != null! ) c.ForceUpdate( cameraRotation );
        }

        yield return null;
    }
}
