function [EVROLIAData, busDataSize] = %--FILE_NAME--(OPTS)
% %--FILE_NAME-- returns the CAN bus data written by SynoBex (%--FILE_PATH--).
if nargin < 1
    OPTS = [];
end
run('%--FILE_PATH_AUX--');
