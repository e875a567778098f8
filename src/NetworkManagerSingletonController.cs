using UnityEngine; 

/// <summary>
/// Keeps one instance alive; any later copy destroys its own game object in Awake, so the first one
/// to wake wins.
/// </summary>
public class NetworkManagerSingletonController : MonoBehaviour {
    private static NetworkManagerSingletonController singleton;

    private void Awake() {
        //If there isn't an object already
        if (!singleton) {
            //This instance is the singleton
            singleton = this;
        }
        else {
            //Destroy this instance
            Destroy(gameObject);
            return;
        }
    }
}
