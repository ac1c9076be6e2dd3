/*
 * Marks an object for the minimap radar. While enabled with showOnRadar set, it sits in
 * MinimapRadar's shared icon list, which reads its position and colour when drawing. It also
 * records when it was last sighted, measured from level load.
 */
using UnityEngine;

public class MinimapIcon : MonoBehaviour
{
    [SerializeField]
    private Transform _target;
    [SerializeField]
    private Transform _parent;
    [SerializeField]
    private Vector3 _initialEulerRotation = new Vector3( -90, 0, 180 );
    [SerializeField]
    private Color _radarColor = Color.blue;
    [SerializeField]
    private bool _rotateWithParent;
    [SerializeField]
    private bool _showOnRadar;
    private Quaternion _initialRotation;
    private bool _sighted;
    private float _lastSighted;

    private Transform target => (_target == null) ? transform : _target;

    public bool sighted
    {
        get
        {
            return _sighted;
        }
        set
        {
            _sighted = value;
            // Any assignment, true or false, restamps the time, so timeSinceLastSighted counts
            // from the latest set.
            _lastSighted = Time.timeSinceLevelLoad;
        }
    }

    public float timeSinceLastSighted => Time.timeSinceLevelLoad - _lastSighted;

    public Color color => _radarColor;
    public bool showOnRadar => _showOnRadar;
    private void Awake()
    {
        _initialRotation = Quaternion.Euler( _initialEulerRotation );
    }

    private void OnEnable() 
    {
        if( _showOnRadar )
            MinimapRadar.AddIcon( this );
    }

    private void OnDisable()
    {
        // Removal runs whatever showOnRadar is; List.Remove leaves the list unchanged for an icon
        // it does not hold.
        MinimapRadar.RemoveIcon( this );
    }
}
