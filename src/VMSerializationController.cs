/*
 * Declares a MonoBehaviour component that has no members of its own.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IXRANEX {
    public class VMSerializationController : MonoBehaviour {
    }
}
