/*
 * On Execute, shuts down listed enemies and scene objects in a fixed order. It activates objects,
 * destroys each spider spawner while silently defeating its spiders, defeats damageables without
 * destruction, and stops particle systems. It then deactivates objects, calls
 * SetActiveSaveDataOnly(false) on a further set, and finally forwards Execute to each global
 * reference that resolves to an IExec.
 */
using UnityEngine;

public class WeakPointEnemyShutdowns : MonoBehaviour, IExec {
    [SerializeField]
    protected SaveObjectActivator[] setActiveDirects;
    [SerializeField]
    protected SaveObjectActivator[] setInactiveDirects;
    [SerializeField]
    protected SaveObjectActivator[] setInactiveDirectSaveDataOnly;
    [SerializeField]
    protected SpiderSpawnerAlarmTarget[] spiderSpawners;
    [SerializeField]
    protected Damageable[] defeatNoDestruction;
    [SerializeField]
    protected ParticleSystem[] particleSystemsToStop;
    [SerializeField, GlobalReference.GlobalReferenceFieldType(typeof(IExec), true)]
    protected GlobalReference.GlobalReferenceField[] remoteExecs;

    void IExec.Execute() {
        for (int i = 0; i < setActiveDirects.Length; i++) {
            setActiveDirects[i].SetActiveDirect(true);
        }

        for (int i=0; i < spiderSpawners.Length; i++)
        {
            // Goes through the spawner's FinishDestroy, so, unlike the weak-point route, no
            // destruction value is added.
            spiderSpawners[i].DestroySelfAndSpidersSilent();
        }

        for (int i = 0; i < defeatNoDestruction.Length; i++) {
            if (defeatNoDestruction[i] != null)
                defeatNoDestruction[i].DefeatNoDestruction();
        }

        for (int i = 0; i < particleSystemsToStop.Length; i++)
        {
            particleSystemsToStop[i].Stop();
        }

        for (int i = 0; i < setInactiveDirects.Length; i++) {
            setInactiveDirects[i].SetActiveDirect(false);
        }
        for (int i = 0; i < setInactiveDirectSaveDataOnly.Length; i++) {
            setInactiveDirectSaveDataOnly[i].SetActiveSaveDataOnly(false);
        }

        if (remoteExecs != null) {
            for (int i = 0; i < remoteExecs.Length; i++) {
                var target = remoteExecs[i].Get<UnityEngine.Object>();
                // Resolved targets that do not implement IExec are skipped.
                if (target is IExec)
                    (target as IExec).Execute();
            }
        }
    }
}
