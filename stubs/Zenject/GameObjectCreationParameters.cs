// Stand-in for Zenject: name and parent of a GameObject the container creates.
using UnityEngine;

namespace Zenject
{
    public class GameObjectCreationParameters
    {
        public string Name { get; set; }
        public Transform ParentTransform { get; set; }
    }
}
