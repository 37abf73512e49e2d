// Stand-in for the StickFightMaps add-on: the boss sloth's physics object and the calls it takes over the network.
using Photon.Pun;
using UnityEngine;

namespace StickFightMaps.MonoBehaviours
{
    public class BossSlothPhysicsObject : MonoBehaviour
    {
        public Vector3 scale;
        public bool hingeRight;
        public int chainLinks;

        private void Start()
        {
            GetComponent<PhotonView>().RPC("RPCA_DoScaling", RpcTarget.All, transform.lossyScale);
        }

        public void RPCA_DoScaling(Vector3 scale)
        {
            this.scale = scale;
        }

        public void RPCA_SetupHinge(bool right)
        {
            hingeRight = right;
        }

        public void RPCA_SetupChain(int links)
        {
            chainLinks = links;
        }
    }
}
