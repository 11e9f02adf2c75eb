using System;
using System.Collections.Generic;
using DL500.Utilities;

namespace DL500.CommandControl
{
    interface IAreaWalkTestDialog : ICommandControlGenericDialog
    {
        /// <summary>
        /// Raised by the user to begin walking the sensors.
        /// </summary>
        event Action<Object> StartWalk; // the parameter is the test instance

        void DisplayWalkTestList(List<WalkTestListItem> walkTestItems);

        /// <summary>
        /// Indicates that the walktest list has been populated and the walktest test can start.
        /// </summary>
        void WalkTestReadyToStart();

        /// <summary>
        /// Called when the walk test ends, after which no more test events should be expected.
        /// </summary>
        void WalkTestFinished();

        /// <summary>
        /// Reports one item from the displayed list as tested.
        /// </summary>
        void WalkTestEvent(WalkTestListItem tested);
    }
}
