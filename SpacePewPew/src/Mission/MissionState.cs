using System;
using System.Collections.Generic;
using System.Numerics;
using SpacePewPew.Ai;
using SpacePewPew.Entities;
using RectangleF = SharpDX.RectangleF;

namespace SpacePewPew.Mission;

/// <summary>
/// An object representing a set of scripted mission steps for a <see cref="Ship"/>.
/// </summary>
/// <param name="entity">The entity to build the mission steps for.</param>
public class MissionState(Ship entity)
{
    #region Variables.
    /// <summary>
    /// The goto information.
    /// </summary>
    private readonly List<(RectangleF region, Vector2? offset)> _gotoRegions = [];

    /// <summary>
    /// The wait at information.
    /// </summary>
    private readonly List<(RectangleF region, float seconds)> _waitAtRegions = [];

    /// <summary>
    /// The mission steps.
    /// </summary>
    private readonly List<(MissionAiState Step, int index)> _missionSteps = [];

    /// <summary>
    /// The wait times.
    /// </summary>
    private readonly List<float> _waitTimes = [];

    /// <summary>
    /// The index of the current mission step.
    /// </summary>
    private int _index;
    #endregion
    #region Properties.
    /// <summary>
    /// Property to return the entity associated with this mission.
    /// </summary>
    public Ship Entity
    {
        get;
    } = entity;

    /// <summary>
    /// Property to return the number of steps this mission state has.
    /// </summary>
    public int StepCount => _missionSteps.Count;
    #endregion

    #region Methods.
    /// <summary>
    /// Function to add a goto step to the mission state.
    /// </summary>
    /// <param name="region">A rectangle representing the region to travel to, relative to the current map origin.</param>
    /// <param name="offset">[Optional] A 2D vector offset from the center of <paramref name="region"/> to use as a reference point.</param>
    public void AddGoto(RectangleF region, Vector2? offset = null)
    {
        // The index is read before Add, so it is the new entry's position in its own list. A step
        // stores its kind plus that index.
        int index = _gotoRegions.Count;
        _gotoRegions.Add((region, offset));
        _missionSteps.Add((MissionAiState.Goto, index));
    }

    /// <summary>
    /// Function to add a wait step for the specified number of seconds.
    /// </summary>
    /// <param name="time">The number of seconds to wait.</param>
    public void AddWait(float time)
    {
        int index = _waitTimes.Count;
        _waitTimes.Add(time);
        _missionSteps.Add((MissionAiState.Wait, index));
    }

    /// <summary>
    /// Function to add a wait step for the specified number of seconds at a location on the map.
    /// </summary>
    /// <param name="region">A rectangle representing the region to wait at, relative to the current map origin.</param>
    /// <param name="seconds">The number of seconds to wait.</param>
    public void AddWaitAt(RectangleF region, float seconds)
    {
        int index = _waitAtRegions.Count;
        _waitAtRegions.Add((region, seconds));
        _missionSteps.Add((MissionAiState.WaitAt, index));
    }

    /// <summary>
    /// Function to add a step to stop waiting.
    /// </summary>
    public void AddStopWaiting() => _missionSteps.Add((MissionAiState.StopWaiting, -1));

    /// <summary>
    /// Function to progress to the next mission step.
    /// </summary>
    public void Progress(StandardShipBehaviors standard, CombatShipBehavior combat)
    {
        // Once past the last step, Progress does nothing.
        if (_index >= _missionSteps.Count)
        {
            return;
        }

        (MissionAiState stateType, int index) = _missionSteps[_index];

        // Progress is called repeatedly. A step advances only when its behavior returns true;
        // otherwise the same step runs again on the next call.
        switch (stateType)
        {
            case MissionAiState.Goto:
                (RectangleF region, Vector2? offset) = _gotoRegions[index];

                if (standard.GotoRegion(region, offset))
                {
                    _index++;
                }

                break;
            case MissionAiState.Wait:
                // Wait reads from _waitTimes while WaitAt reads from _waitAtRegions. The step's
                // index is only valid for the list of its own kind.
                if (standard.WaitForSeconds(_waitTimes[index]))
                {
                    _index++;
                }

                break;
            case MissionAiState.WaitAt:
                (RectangleF region, float secs) waitAtData = _waitAtRegions[index];

                if (standard.WaitAt(waitAtData.region, waitAtData.secs))
                {
                    _index++;
                }

                break;
            case MissionAiState.StopWaiting:
                standard.StopWaiting();
                _index++;
                break;
        }
    }
    #endregion
}
