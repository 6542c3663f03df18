using UnityEngine;

namespace PeldaDex.Shared
{
    /// <summary>
    /// Draws the icon bar and tells it when its host goes away.
    /// </summary>
    internal sealed class IconBarHost : MonoBehaviour
    {
        /// <summary>
        /// Unity may call this several times a frame, once per GUI event.
        /// </summary>
        private void OnGUI() => IconBar.HostGUI(gameObject);
        private void OnDestroy() => IconBar.HostDestroyed();
    }
}
