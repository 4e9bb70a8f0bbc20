/*
 * Steps registered iterators once per Update call. When a routine's current value is itself an
 * iterator, that inner one is stepped until it is done before the outer routine resumes.
 */
using System.Collections;
using System.Collections.Generic;

//Maager of all coroutines in the engine.
public static class CoroutineManager {

	static List<IEnumerator> coroutines = new List<IEnumerator>();
	static List<IEnumerator> routinesToRemove = new List<IEnumerator>();


	public static void Add(IEnumerator routine) {
		coroutines.Add(routine);
	}

	public static void Update() {
		foreach(IEnumerator routine in coroutines) {
			if(routine.Current is IEnumerator) {
				IEnumerator inner = (IEnumerator) routine.Current;
				if(inner.MoveNext()) continue;
				if(routine.MoveNext() == false) {
					routinesToRemove.Add(routine);
				}
			}
			else {
				if(routine.MoveNext() == false) {
					routinesToRemove.Add(routine);
				}
			}
		}
		// Finished routines are removed after the loop, because changing the list inside foreach
		// throws.
		CleanUp();
	}

	static void CleanUp() {
		foreach(IEnumerator item in routinesToRemove) {
			coroutines.Remove(item);
		}
		routinesToRemove.Clear();
	}



}
