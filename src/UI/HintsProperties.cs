using Engine;
using UnityEngine;

namespace UI
{
}
