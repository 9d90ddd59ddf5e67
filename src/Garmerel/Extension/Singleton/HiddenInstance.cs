/*
 * Lazy singleton base for MonoBehaviours. It returns the first loaded T, or otherwise creates one
 * on a hidden, unsaved GameObject that survives scene loads.
 */
using UnityEngine;

namespace Garmerel.Extension.Singleton
{
    public class HiddenInstance<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;
    
        public static T Instance
        {
            get
            {
                // Unity's bool conversion treats a destroyed object as missing, so a destroyed
                // instance is found again or recreated.
                if(!_instance)
                {
                    _instance = FindObjectOfType(typeof(T)) as T;
	         
                    if(!_instance)
                    {
                        var obj = new GameObject
                        {
                            hideFlags = HideFlags.HideAndDontSave
                        };
	             
                        _instance = obj.AddComponent<T>();
	                 
                        obj.name = typeof(T).ToString (); //*OPTIONAL* change object name to class name.
	                 
                        DontDestroyOnLoad(obj);
                    }
                }
                return _instance;
            }
        }
    }
}
