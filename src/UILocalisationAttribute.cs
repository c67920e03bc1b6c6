using UnityEngine;

// Marks a string field that holds a key of the localisation table.
public class UILocalisationAttribute : PropertyAttribute { }
