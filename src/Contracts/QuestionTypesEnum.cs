namespace Teldetix.Contracts.Questions
{
    /// <summary>
    /// One value per question type; the other names are aliases of the same value.
    /// </summary>
    public enum QuestionTypesEnum
    {
        Empty = 0,
        Unknown = Empty,
        NotDefined = Empty,
        Single = 1,
        Regular = Single,
        SingleColumnMatching = Single,
        Quantity = 2,
        Battery = 3,
        Matrix = Battery,
        MultiMentionTable = Battery,
        Multiple = 4,
        OpenEnded = 5,
        Open = OpenEnded,
        MultipleColumnsMatching = OpenEnded
    }
}
