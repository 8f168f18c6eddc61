/*
 * Holds the face texture sets and the no-connection texture.
 */
using UnityEngine;

[SerializeAll]
public class BuildingUnitConstants : Singleton {
    public Texture[] SadFaces;
    public Texture[] NeutralFaces;
    public Texture[] HappyFaces;
    public Texture NoConnection;
}
