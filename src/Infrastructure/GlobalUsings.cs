global using DataStatusEnum = Teldetix.DataStatus.StatusTypes;
global using DataStatusType = Teldetix.DataStatus.StatusTypes;
global using TooMuchRowsAreSelectedException = Teldetix.Ntable.Errors.TooMuchRowsAreSelectedException;
