namespace Game.Tutorial
{
    /// <summary>
    /// Record of one tutorial step's outcome. The defaults FAILED, -1 and -1.0 stand until the step
    /// is filled in.
    /// </summary>
    public class TutorialStep
    {
        public bool _tutorialComplete = false;

        //The ID of the step
        public string _stepId = string.Empty;

        //Whether this step was completed successfully, whether it failed, or whether it was not attempted
        public StepStatus _stepStatus = StepStatus.FAILED;

        //What step number this step is?
        public int _stepNumber = -1;

        //How long did the player take to complete this step?
        public float _stepTime = -1.0f;

        /// <summary>
        /// Fields are separated by "/" on a single line, for example "ID: a/ Sequence Number: 2/
        /// ...".
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "ID: {0}/" +
                " Sequence Number: {1}/" +
                " Status: {2}/" +
                " Time taken: {3}/" +
                " Tutorial Complete: {4}",
                _stepId,
                _stepNumber,
                _stepStatus,
                _stepTime,
                _tutorialComplete);
        }
    }
}
