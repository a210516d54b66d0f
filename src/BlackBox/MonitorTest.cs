/*
 * Sets a child TextMeshPro label's text, either locally or through a Photon RPC that runs the same
 * setter on every client.
 */
using UnityEngine;
using TMPro;
using Photon;
using Photon.Pun;
using System.Linq;

namespace Blackbox {
    public class MonitorTest : MonoBehaviour {
        public TextMeshProUGUI textObj;
        
        // Start is called before the first frame update
        public void Start() {
            this.textObj = base.GetComponentInChildren<TextMeshProUGUI>();
        }

        [PunRPC]
        public void setTextRPC(string text) {
            textObj.text = text;
        }

        public void setText(string text, bool multiplayer=true) {
            if (!multiplayer) {
                setTextRPC(text);
            } else {
                PhotonView view = base.GetComponent<PhotonView>();
                // RpcTarget.All includes the sender, so its own label also updates; the name
                // string must match the RPC method.
                view.RPC("setTextRPC", RpcTarget.All, text);
            }
        }
    }
}
