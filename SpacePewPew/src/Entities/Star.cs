/*
 * Builds a sprite entity from star data. It keeps that data and the resources so that cloning
 * builds a new Star from a copy of the data, rather than a plain SpriteEntity.
 */
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;

namespace SpacePewPew.Entities;

public class Star
    : SpriteEntity
{
    #region Variables
    private readonly IMapResources _resources;
    private readonly StarData _data;
    #endregion

    #region Methods
    public void UpdateFromTemplate(StarData newData)
    {
    }

    /// <summary>
    /// Copies _data, so the clone and this star do not share one data object.
    /// </summary>
    protected override Entity OnClone(string name) => new Star(name,
                                                               new StarData(_data),
                                                               _resources);
    #endregion

    #region Constructor/Finalizer
    internal Star(string name, StarData data, IMapResources resources)
        : base(name, data, resources)
    {
        _data = data;
        _resources = resources;
    }
    #endregion
}
