/*
 * Draws direction markers near the edge of the minimap view for icons and objective indicators.
 * Icons join through the static AddIcon and RemoveIcon. Before each render, this rebuilds a
 * command buffer attached to MinimapCameraController's camera, with one mesh per registered icon
 * and per ObjectiveManager indicator. Each marker sits on a ring just inside the view edge, points
 * toward its target and fades in as the target moves farther out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using ExtensionMethods;

public class MinimapRadar : MonoBehaviour
{
    public Mesh _radarMesh;
    public Material _radarMat;
    public float _radarIconSize = 0.65f;
    private CommandBuffer _commandBuffer;
    private MaterialPropertyBlock _matBlock;
    private int _colorID = Shader.PropertyToID("_Color");
    private static bool _needsUpdate = false;
    public static List<MinimapIcon> allIcons = new List<MinimapIcon>();

    public static void AddIcon( MinimapIcon icon )
    {
        allIcons.Add( icon );
        _needsUpdate = true;
    }

    public static void RemoveIcon( MinimapIcon icon )
    {
        allIcons.Remove( icon );
        _needsUpdate = true;
    }
    
    private void OnDestroy()
    {
        DisposeCommandBuffer();
    }
    
    private void DisposeCommandBuffer()
    {
        if( _commandBuffer != null )
            _commandBuffer.Dispose();

        _commandBuffer = null;
    }

    private void OnPreRender()
    {
        MinimapCameraController camera = MinimapCameraController.instance;
        if( camera == null )
        {
            DisposeCommandBuffer();
            return;
        }

        Camera radarCamera = camera.Camera;
        if( radarCamera == null )
        {
            DisposeCommandBuffer();
            return;
        }

        if( _commandBuffer == null )
        {
            _commandBuffer = new CommandBuffer
            {
                name = "Radar Icons"
            };

            // The buffer is attached once and refilled every frame after Clear. It executes after
            // the forward pass's transparent geometry.
            radarCamera.AddCommandBuffer( CameraEvent.AfterForwardAlpha, _commandBuffer );
        }

        if( _matBlock == null )
            _matBlock = new MaterialPropertyBlock();

        _commandBuffer.Clear();

        Vector3 camPos = radarCamera.transform.position;

        float orthoSize = radarCamera.orthographicSize;
        Vector3 scale = Vector3.one * ( orthoSize * _radarIconSize );
        // The ring sits half an icon inside the view edge. For example, orthoSize 20 and icon size
        // 0.65 give a scale of 13 and a ring radius of 20 − 6.5 = 13.5.
        float radarIconOffsetDist = orthoSize - orthoSize * _radarIconSize * 0.5f;

        for( int i = 0; i < allIcons.Count; i++ )
        {
            MinimapIcon icon = allIcons[ i ];
            // Inactive or hidden icons are skipped but kept in the list.
            if( !icon.gameObject.activeInHierarchy || !icon.showOnRadar )
                continue;

            Vector3 iconPos = icon.transform.position;
            Color iconColor = icon.color;

            DrawIcon( iconPos, iconColor, camPos, radarIconOffsetDist, orthoSize, scale );
        }

        if( ObjectiveManager.instance != null )
        {
            for( int i = 0; i < ObjectiveManager.instance.Indicators; i++ )
            {
                ObjectiveDefinition.ObjectiveIndicatorData ind = ObjectiveManager.instance.GetIndicator( i );
                DrawIcon( ind.pos, ind.col, camPos, radarIconOffsetDist, orthoSize, scale );
            }
        }
    }

    private void DrawIcon( Vector3 iconPos, Color iconColor, Vector3 minimapPos, float radarIconOffsetDist, float orthoSize, Vector3 scale )
    {
        Vector3 camToIcon = ( iconPos - minimapPos ).x_z( 0 );
        float camToIconDist = camToIcon.magnitude;

        // Targets closer than the ring radius get no marker.
        if( camToIconDist < radarIconOffsetDist )
            return;

        // Alpha rises from 0 at the ring to full at the view edge. With orthoSize 20 and ring
        // 13.5, a target 16.75 away gets 3.25 / 6.5 = 0.5.
        iconColor.a *= Mathf.Clamp01( ( camToIconDist - radarIconOffsetDist ) / ( orthoSize - radarIconOffsetDist ) );

        _matBlock.SetColor( _colorID, iconColor );
        Vector3 iconDir = camToIcon.normalized;
        Vector3 pos = iconDir * radarIconOffsetDist + minimapPos;
        // Puts the marker one unit below the camera, which the controller turns to look straight
        // down.
        pos.y--;
        // The mesh faces down, and its up axis points toward the target.
        Quaternion rot = Quaternion.LookRotation( Vector3.down, iconDir );
        Matrix4x4 trs = Matrix4x4.TRS( pos, rot, scale );

        _commandBuffer.DrawMesh( _radarMesh, trs, _radarMat, 0, -1, _matBlock );
    }
}
