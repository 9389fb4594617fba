// Stand-in for the PTM tank-construction asset's part scripts (plain marker components: they build nothing).
using UnityEngine;

namespace ChobiAssets.PTM
{
    public partial class Create_IdlerWheel_CS : MonoBehaviour { }
    public partial class Create_RoadWheel_CS : MonoBehaviour { }
    public partial class Create_RoadWheel_Type89_CS : MonoBehaviour { }
    public partial class Create_SprocketWheel_CS : MonoBehaviour { }
    public partial class Create_SupportWheel_CS : MonoBehaviour { }
    public partial class Create_SwingBall_CS : MonoBehaviour { }
    public partial class Create_TrackBelt_CS : MonoBehaviour { }
    public partial class Drive_Wheel_CS : MonoBehaviour { }
    public partial class Static_Wheel_CS : MonoBehaviour { }
}
