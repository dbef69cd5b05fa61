MARK125 test project (RS232, RS485, LCD, LED)
