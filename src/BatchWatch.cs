using UnityEngine;

// Token: 0x0200008C RID: 140
public class BatchWatch : MonoBehaviour
{
}
