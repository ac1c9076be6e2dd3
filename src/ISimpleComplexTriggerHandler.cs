using UnityEngine;

public interface ISimpleComplexTriggerHandler
{
	void OnSCTriggerEnter(Collider coll);

	void OnSCTriggerExit(Collider coll);
}
