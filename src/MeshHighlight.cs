using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

public class MeshHighlight : HighlightBase {

    [SerializeField] private Renderer rend;

    [SerializeField] private List<Renderer> renderers = new List<Renderer>();

    [SerializeField] private Color highlightColor = Color.white;

    private int msaa_rtid = Shader.PropertyToID("_HighlightMSAABuffer");
    private int buffer_rtid = Shader.PropertyToID("_HighlightBuffer");
    private int highlightColor_id = Shader.PropertyToID("_HighlightColor");
    private int highlightStartTime_id = Shader.PropertyToID("_HighlightStartTime");

    private static Material highlightMat;
    private static Material highlightBufferMat;

    private CommandBuffer commandBuffer;
    private Camera bufferCamera;

    private bool highlightEnabled;

    private void Awake() {
        if (rend != null) {
            if (renderers == null || renderers.Count == 0) {
                Debug.LogError("Mesh Highlight needs to be updated!", this.gameObject);
                if (renderers == null) {
                    renderers = new List<Renderer>();
                }
                renderers.Add(rend);
            }
        }
    }

    private Mesh MeshFromRenderer(Renderer r) {
#if UNITY_5_4_OR_NEWER
        if (r is SkinnedMeshRenderer) {
            return (r as SkinnedMeshRenderer).sharedMesh;
        }
#endif
        if (r is MeshRenderer) {
            return r.GetComponent<MeshFilter>().sharedMesh;
        }
        return null;
    }

    private void CreateCommandBuffer() {
        int[] subMesh_count = new int[renderers.Count];
        for (int i = 0; i < renderers.Count; ++i) {
            Mesh m = MeshFromRenderer(renderers[i]);
            if (m != null) {
                if (renderers[i].isPartOfStaticBatch) {
                    subMesh_count[i] = 1;
                } else {
                    subMesh_count[i] = m.subMeshCount;
                }
            }
        }

        if (highlightMat == null) {
            highlightMat = new Material(Shader.Find("QUAVITO/Highlight"));
            highlightMat.enableInstancing = true;
        }
        if (highlightBufferMat == null) {
            highlightBufferMat = new Material(Shader.Find("Hidden/HighlightBuffer"));
            highlightBufferMat.enableInstancing = true;
        }

        if (commandBuffer == null) {
            commandBuffer = new CommandBuffer();
        } else {
            commandBuffer.Clear();
        }

        bool needMSAA = true;

        int screenWidth = -1;
        int aaLevel = 4;
        if (!needMSAA) {
            screenWidth = -2;
            aaLevel = 1;
        }

        commandBuffer.GetTemporaryRT(msaa_rtid, screenWidth, screenWidth, 0, FilterMode.Bilinear, RenderTextureFormat.R8, RenderTextureReadWrite.Linear, aaLevel);

        RenderTargetIdentifier msaabuffer = new RenderTargetIdentifier(msaa_rtid);

        commandBuffer.SetRenderTarget(msaabuffer);
        commandBuffer.ClearRenderTarget(false, true, Color.white);

        for (int i = 0; i < renderers.Count; ++i) {
            for (int subMesh = 0; subMesh < subMesh_count[i]; ++subMesh) {
                commandBuffer.DrawRenderer(renderers[i], highlightBufferMat, subMesh, 0);
            }
        }

        if (needMSAA) {
            commandBuffer.GetTemporaryRT(buffer_rtid, -2, -2, 0, FilterMode.Bilinear, RenderTextureFormat.R8, RenderTextureReadWrite.sRGB);
            commandBuffer.Blit(msaa_rtid, buffer_rtid, highlightBufferMat, 3);
            commandBuffer.ReleaseTemporaryRT(msaa_rtid);
        } else {
            commandBuffer.GetTemporaryRT(buffer_rtid, -3, -3, 0, FilterMode.Bilinear, RenderTextureFormat.R8, RenderTextureReadWrite.sRGB);
            int scratchBuffer_rtid = Shader.PropertyToID("_HighlightScratchBuffer");
            commandBuffer.GetTemporaryRT(scratchBuffer_rtid, -3, -3, 0, FilterMode.Bilinear, RenderTextureFormat.R8, RenderTextureReadWrite.Default);

            int blurOffsetScale_id = Shader.PropertyToID("_HighlightBlurOffsetScale");
            commandBuffer.SetGlobalVector(blurOffsetScale_id, new Vector4(1.5f, 1.5f, 0, 0));
            commandBuffer.Blit(msaa_rtid, scratchBuffer_rtid, highlightBufferMat, 1);
            commandBuffer.Blit(scratchBuffer_rtid, buffer_rtid, highlightBufferMat, 2);

            commandBuffer.ReleaseTemporaryRT(msaa_rtid);
            commandBuffer.ReleaseTemporaryRT(scratchBuffer_rtid);
        }

        commandBuffer.SetRenderTarget(new RenderTargetIdentifier(BuiltinRenderTextureType.CameraTarget));

        commandBuffer.SetGlobalColor(highlightColor_id, highlightColor);
        commandBuffer.SetGlobalFloat(highlightStartTime_id, Time.timeSinceLevelLoad);

        for (int i = 0; i < renderers.Count; ++i) {
            for (int subMesh = 0; subMesh < subMesh_count[i]; ++subMesh) {
                commandBuffer.DrawRenderer(renderers[i], highlightMat, subMesh, 0);
            }
        }

        for (int i = 0; i < renderers.Count; ++i) {
            for (int subMesh = 0; subMesh < subMesh_count[i]; ++subMesh) {
                commandBuffer.DrawRenderer(renderers[i], highlightMat, subMesh, 1);
            }
        }

        commandBuffer.ReleaseTemporaryRT(buffer_rtid);
    }

    public override void SetHighlight(bool highlight) {
        if (highlight && !highlightEnabled) {
            if (Camera.main != null) {
                if (bufferCamera == null) {
                    CreateCommandBuffer();

                    bufferCamera = Camera.main;
                    bufferCamera.AddCommandBuffer(CameraEvent.AfterForwardAlpha, commandBuffer);
                    highlightEnabled = true;
                }
            }
        } else if (highlightEnabled && !highlight) {
            if (bufferCamera != null) {
                bufferCamera.RemoveCommandBuffer(CameraEvent.AfterForwardAlpha, commandBuffer);
                bufferCamera = null;
                highlightEnabled = false;
            }
        }
    }

    protected void OnDestroy() {
        if (bufferCamera != null) {
            if (commandBuffer != null) {
                bufferCamera.RemoveCommandBuffer(CameraEvent.AfterForwardAlpha, commandBuffer);
            }
        }
    }

}
