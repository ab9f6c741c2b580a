%--BUSDATA_SIZE--
end
