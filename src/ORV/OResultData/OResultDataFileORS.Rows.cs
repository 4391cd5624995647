// The row loading half of OResultDataFileORS: copies one run's input and function values from the data source.
namespace ORV.OResultData
{
    sealed partial class OResultDataFileORS
    {
        private void fill_input_row(uint row, uint inputCount)
        {
            for (uint i = 0; i < inputCount; i++)
                _inputs[row, i] = _data_source.GetInputValue(row, i);
        }

        private void fill_value_row(uint row, uint funcCount)
        {
            for (uint f = 0; f < funcCount; f++)
                _values[row, f] = _data_source.GetFunctionValue(row, f);
        }
    }
}
